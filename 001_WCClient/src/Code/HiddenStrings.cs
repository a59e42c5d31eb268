// The code hides many of its strings behind lookups by number (or by an encrypted text). These classes stand
// in for those lookups: each answers a placeholder made from the id ("#382") and decodes nothing.
// Calls with no id answer "#" and the accessor's name; the warm-up calls do nothing.

namespace StringTable
{
    public static class ResourceLookup
    {
        public static string GDW0hjWIw4Y(int id) { return "#" + id; }
        public static string Get(int id) { return "#" + id; }
        public static string GetString(int id) { return "#" + id; }
    }
}

namespace Helpers
{
    public static class CacheKeyBuilder
    {
        public static string DSxib30Tiuu(int id) { return "#" + id; }
        public static string GetString(int id) { return "#" + id; }
    }
}

namespace pxZJWPmTMEfAcjLiHpZ
{
    public static class YVqewgmWMdhZpSnWcIJ
    {
        public static string l6GJufBFqxU(int id) { return "#" + id; }
    }
}

namespace OM6Sa2D36ApJ43K2X9S
{
    public static class aQxUTnD8si5iwsHLNDy
    {
        public static string CaxZiI78e0V(int id) { return "#" + id; }
    }
}

namespace K5uv5kqxle0iP5BWdEd
{
    public static class BsAArRqRs4rtC39m48T
    {
        public static string nYZoSQRIhsn(int id) { return "#" + id; }
    }
}

public static class Dt8uHsGI8yiMJvXr7oMP
{
    public static string f6OENe2Igt8Bgsi2z9iP(int id) { return "#" + id; }
}

namespace ResourceHost
{
    public static class ResourceTable
    {
        public static string GDW0hjWIw4Y(int id) { return "#" + id; }
        public static string GetString(int id) { return "#" + id; }
    }
}

namespace mjeLm5oh1uTCDAMHdRb
{
    public static class GApNEGoBLdaXiMr7N4c
    {
        public static string znZTgQ5dIV7(int id) { return "#" + id; }
    }
}

namespace ResourceStore
{
    public static class TextResourceReader
    {
        public static string l3Jqx4vynAG(int id) { return "#" + id; }
    }
}

namespace ResourceStrings
{
    public static class ResourceLookup
    {
        public static string GetString(int id) { return "#" + id; }
    }
}

namespace ResourceStrings
{
    public static class StringTable
    {
        public static string LE59mMVYWwu(int id) { return "#" + id; }
    }
}

namespace Bbf9sqKF2tETICvGr7
{
    public static class l9LEeNtjuF0fBxVtnb
    {
        public static string Y0rCKFOGoQ(int id) { return "#" + id; }
    }
}

namespace P483H8zrE7D90GefQr
{
    public static class dWyccaRTAJL6ifu31W
    {
        public static string BJ9OhU21Ys(int id) { return "#" + id; }
        public static string hb2ExTRHyO(string id, object key) { return "#" + id; }
    }
}

namespace WarmupSupport
{
    public static class TypeWarmer
    {
        public static void Warmup() { }
    }
}

namespace AppContextProvider
{
    public static class RuntimeHelper
    {
        public static string COMMON_UPLOAD_FAILED { get { return "#COMMON_UPLOAD_FAILED"; } }
        public static string ASsGqCsYWT() { return "#ASsGqCsYWT"; }
        public static string B5XGtfXTMQ() { return "#B5XGtfXTMQ"; }
        public static string Bi2GjVPKF4() { return "#Bi2GjVPKF4"; }
        public static string DfeJKmVs6p() { return "#DfeJKmVs6p"; }
        public static string GetAppSetting() { return "#GetAppSetting"; }
        public static string GetCachedSetting() { return "#GetCachedSetting"; }
        public static string GetCachedState() { return "#GetCachedState"; }
        public static string GetCommonDataRecord() { return "#GetCommonDataRecord"; }
        public static string GetCommonDataValue() { return "#GetCommonDataValue"; }
        public static string GetDataSnapshot() { return "#GetDataSnapshot"; }
        public static string GetConfirmMessage() { return "#GetConfirmMessage"; }
        public static string GetCurrentValue() { return "#GetCurrentValue"; }
        public static string GetDefaultConfig() { return "#GetDefaultConfig"; }
        public static string GetDefaultValue() { return "#GetDefaultValue"; }
        public static string GetDeviceName() { return "#GetDeviceName"; }
        public static string GetEditFormUrl() { return "#GetEditFormUrl"; }
        public static string GetExportFailedText() { return "#GetExportFailedText"; }
        public static string GetExportSuccessText() { return "#GetExportSuccessText"; }
        public static string GetLoadFailMessage() { return "#GetLoadFailMessage"; }
        public static string GetLocalizedText() { return "#GetLocalizedText"; }
        public static string GetMachineId() { return "#GetMachineId"; }
        public static string GetNoDataText() { return "#GetNoDataText"; }
        public static string GetNullableValue() { return "#GetNullableValue"; }
        public static string GetPrimaryConfig() { return "#GetPrimaryConfig"; }
        public static string GetProfileInfo() { return "#GetProfileInfo"; }
        public static string GetRuntimeState() { return "#GetRuntimeState"; }
        public static string GetRuntimeValue() { return "#GetRuntimeValue"; }
        public static string GetSaveFailMessage() { return "#GetSaveFailMessage"; }
        public static string GetSaveFailedText() { return "#GetSaveFailedText"; }
        public static string GetSaveSuccessMessage() { return "#GetSaveSuccessMessage"; }
        public static string GetSecondarySetting() { return "#GetSecondarySetting"; }
        public static string GetSessionData() { return "#GetSessionData"; }
        public static string GetSessionKey() { return "#GetSessionKey"; }
        public static string GetSessionTag() { return "#GetSessionTag"; }
        public static string GetSessionValue() { return "#GetSessionValue"; }
        public static string GetStoredValue() { return "#GetStoredValue"; }
        public static string GetUploadFailedMessage() { return "#GetUploadFailedMessage"; }
        public static string HtS81wVE48() { return "#HtS81wVE48"; }
        public static string IPIGYUmhdF() { return "#IPIGYUmhdF"; }
        public static string IhaqjWUayE() { return "#IhaqjWUayE"; }
        public static string LmqJcMq0l2() { return "#LmqJcMq0l2"; }
        public static string OEbGBLQAyb() { return "#OEbGBLQAyb"; }
        public static string OPOGPO5mqC() { return "#OPOGPO5mqC"; }
        public static string TfNGbX0D87() { return "#TfNGbX0D87"; }
        public static string UeMJt0D448() { return "#UeMJt0D448"; }
        public static string Ur7GXqiOax() { return "#Ur7GXqiOax"; }
        public static string WE68tYN8QQ() { return "#WE68tYN8QQ"; }
        public static string WjAGxU0bEu() { return "#WjAGxU0bEu"; }
        public static string WlCGU88Lgn() { return "#WlCGU88Lgn"; }
        public static string XvyJQBgdgD() { return "#XvyJQBgdgD"; }
        public static string dHgGNtV9aY() { return "#dHgGNtV9aY"; }
        public static string dQwJjg0pmQ() { return "#dQwJjg0pmQ"; }
        public static string dtPGHPoNdW() { return "#dtPGHPoNdW"; }
        public static string eKwJ63YWXG() { return "#eKwJ63YWXG"; }
        public static string hop8jO37Gk() { return "#hop8jO37Gk"; }
        public static string mlTG10Q3OU() { return "#mlTG10Q3OU"; }
        public static string oxs8QnRQ6Z() { return "#oxs8QnRQ6Z"; }
        public static string pu1qf6hOia() { return "#pu1qf6hOia"; }
        public static string u4eqHTwhCq() { return "#u4eqHTwhCq"; }
        public static string uc4GkP6SPK() { return "#uc4GkP6SPK"; }
        public static string vXSGGJoHLZ() { return "#vXSGGJoHLZ"; }
        public static string vrJq5RSKZK() { return "#vrJq5RSKZK"; }
    }
}

namespace AppSession
{
    public static class AppDataProvider
    {
        public static string Ab4v9wj6Ci() { return "#Ab4v9wj6Ci"; }
        public static string EVNvJkFFW1() { return "#EVNvJkFFW1"; }
        public static string GetAuthToken() { return "#GetAuthToken"; }
        public static string GetCallbackSessionId() { return "#GetCallbackSessionId"; }
        public static string GetConfigValue() { return "#GetConfigValue"; }
        public static string GetCurrentUser() { return "#GetCurrentUser"; }
        public static string GetRandomKey() { return "#GetRandomKey"; }
        public static string GetSessionId() { return "#GetSessionId"; }
        public static string MEfvWk1I7m() { return "#MEfvWk1I7m"; }
        public static string Nwrvvt7UY0() { return "#Nwrvvt7UY0"; }
        public static string Oy2vowKvkk() { return "#Oy2vowKvkk"; }
        public static string PimvErJbMx() { return "#PimvErJbMx"; }
        public static string Q4yveHa1G6() { return "#Q4yveHa1G6"; }
        public static string VGavuZlADC() { return "#VGavuZlADC"; }
        public static string boYvVvoWSy() { return "#boYvVvoWSy"; }
    }
}

namespace SessionServices
{
    public static class SessionProvider
    {
        public static string CHjfYJYQNU() { return "#CHjfYJYQNU"; }
        public static string GetAppInfo() { return "#GetAppInfo"; }
        public static string GetBrowserInfo() { return "#GetBrowserInfo"; }
        public static string GetClientInfo() { return "#GetClientInfo"; }
        public static string GetCurrentAccount() { return "#GetCurrentAccount"; }
        public static string GetDataSource() { return "#GetDataSource"; }
        public static string GetDefaultValue() { return "#GetDefaultValue"; }
        public static string GetLoadSuccessText() { return "#GetLoadSuccessText"; }
        public static string GetOperatorId() { return "#GetOperatorId"; }
        public static string Q8kivShAo9() { return "#Q8kivShAo9"; }
        public static string dyxi9gJwS6() { return "#dyxi9gJwS6"; }
        public static string g5ufp8hNxs() { return "#g5ufp8hNxs"; }
        public static string pR1ioKEeYD() { return "#pR1ioKEeYD"; }
        public static string sM1iewoCia() { return "#sM1iewoCia"; }
        public static string uRxiWRHjBN() { return "#uRxiWRHjBN"; }
    }
}

namespace Localization
{
    public static class StringResources
    {
        public static string LocalizedText09() { return "#LocalizedText09"; }
        public static string LocalizedText10() { return "#LocalizedText10"; }
        public static string LocalizedText11() { return "#LocalizedText11"; }
        public static string LocalizedText13() { return "#LocalizedText13"; }
        public static string LocalizedText14() { return "#LocalizedText14"; }
        public static string LocalizedText18() { return "#LocalizedText18"; }
        public static string LocalizedText20() { return "#LocalizedText20"; }
        public static string LocalizedText21() { return "#LocalizedText21"; }
        public static string LocalizedText22() { return "#LocalizedText22"; }
        public static string LocalizedText24() { return "#LocalizedText24"; }
        public static string LocalizedText25() { return "#LocalizedText25"; }
        public static string LocalizedText26() { return "#LocalizedText26"; }
        public static string LocalizedText28() { return "#LocalizedText28"; }
        public static string LocalizedText44() { return "#LocalizedText44"; }
        public static string LocalizedText51() { return "#LocalizedText51"; }
        public static string LocalizedText53() { return "#LocalizedText53"; }
        public static string LocalizedText54() { return "#LocalizedText54"; }
        public static string LocalizedText55() { return "#LocalizedText55"; }
        public static string LocalizedText57() { return "#LocalizedText57"; }
    }
}

public static class LocalLang
{
    public static string GetString(int id) { return "#" + id; }
}

public static class Texts
{
    public static string Get(int id) { return "#" + id; }
}

public static class StringDecoder
{
    public static string Decode(int id) { return "#" + id; }
}

public static class EnumLanguage
{
    public static string GetStringValue(int id) { return "#" + id; }
}

namespace WCClient.Code
{
    public static class MsgID
    {
        public static string StringIndex(int id) { return "#" + id; }
    }
}

namespace ModuleRegistry
{
    public static class ModuleLocator
    {
        public static string GetSessionId() { return "#GetSessionId"; }
        public static string GetSessionToken() { return "#GetSessionToken"; }
        public static string GetUserName() { return "#GetUserName"; }
        public static string HFZi64sC61() { return "#HFZi64sC61"; }
        public static string MxyiT3bO6y() { return "#MxyiT3bO6y"; }
    }
}
