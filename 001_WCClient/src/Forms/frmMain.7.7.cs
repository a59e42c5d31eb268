using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokeUpdate()
        {
            lhV1nJU9mpt7VoRlFHe(new Action(YiZBLVn8p5), null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokeDefaultUpdate()
        {
            lhV1nJU9mpt7VoRlFHe(frmMain.bb.byd ?? (frmMain.bb.byd = new Action(frmMain.bb.bxt.byn)), null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshItemState(object sender, EventArgs e)
        {
            try
            {
                bool flag = !lIbBomyUB1();
                if (flag)
                {
                    int count = Qx2NTpLvMsySdZFBdFx(zB89LvG57msVIUFl650(Oy5BebIdTE));
                    if (count > 0)
                    {
                        if (count == 1)
                        {
                            uJ1mCB4vsSvWAAGsfoW(Oy5BebIdTE, thQ4HsGkLULbyAp7g88());
                            CTWd3OUaefiIdJANrMD(Oy5BebIdTE, 2);
                        }
                        else
                        {
                            CTWd3OUaefiIdJANrMD(Oy5BebIdTE, 1);
                            uJ1mCB4vsSvWAAGsfoW(Oy5BebIdTE, JA9FIuUF5LuRGsraNNC());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BIWGBMU07jKe6BEirjJ(eh4TKZUvtg12Gs99cmn(CKy22WUDjpUB2EW0mhZ(26356), ex.ToString()));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisableActiveState(object sender, EventArgs e)
        {
            YjHBisf3QZ(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RestoreActiveState(object sender, EventArgs e)
        {
            try
            {
                bool flag = KynI6H6qhYr54Y1PM9U(this);
                if (flag)
                {
                    YjHBisf3QZ(true);
                }
            }
            catch (Exception ex)
            {
                BIWGBMU07jKe6BEirjJ(eh4TKZUvtg12Gs99cmn(CKy22WUDjpUB2EW0mhZ(26412), ex.ToString()));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadUserTag(SessionItem session, ref JObject result)
        {
            UserTag userTag = null;
            IuG3NcGalmcJShH1p57(result, CKy22WUDjpUB2EW0mhZ(26468), null);
            userTag = SettingCacheManager.GetCacheModel<UserTag>((string)KQK1ACUx4gXURa8HRfG(CKy22WUDjpUB2EW0mhZ(26492), vPjc2AGjluGbviEMJik(session), CKy22WUDjpUB2EW0mhZ(584)), "");
            if (userTag != null)
            {
                IuG3NcGalmcJShH1p57(result, CKy22WUDjpUB2EW0mhZ(26468), e78OSKGINKli9pJnXDA(userTag) == null ? null : SbdUuDLa9BgXrH19TcP(vpq6j86e0IcRDmsiKlJ(e78OSKGINKli9pJnXDA(userTag))));
                return;
            }

            bool needFetch = mNGEiCpsS6iIZTTSnCv(session) == 3 || mNGEiCpsS6iIZTTSnCv(session) == 4;
            if (!needFetch)
            {
                return;
            }

            string response = string.Empty;
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            if (token == null)
            {
                return;
            }

            JObject request = new JObject();
            NYkE1jU7oNAHO8fCkCa(request, CKy22WUDjpUB2EW0mhZ(26510), j8lCFFLsg0JWtSrMcv2(TErVW36oxVJPAtEQoWg(bhTyenGmwuQcUSndYcx(token))));
            NYkE1jU7oNAHO8fCkCa(request, CKy22WUDjpUB2EW0mhZ(9088), j8lCFFLsg0JWtSrMcv2(vPjc2AGjluGbviEMJik(session)));

            if (mNGEiCpsS6iIZTTSnCv(session) == 3)
            {
                response = SynchCommonData.WeChat_Token_HttpRequest((string)CKy22WUDjpUB2EW0mhZ(26524), request, "");
            }
            else if (mNGEiCpsS6iIZTTSnCv(session) == 4)
            {
                response = SynchCommonData.WeChatProgramClientHttpRequest((string)CKy22WUDjpUB2EW0mhZ(26548), request, "");
            }

            if (HVjN2a4yGPLEqGch1pU(CKy22WUDjpUB2EW0mhZ(26566), response) == 0)
            {
                return;
            }

            JObject responseObject = vpq6j86e0IcRDmsiKlJ(response) as JObject;
            if (responseObject == null)
            {
                return;
            }

            if (!QyJ0E9GXH2ujUj6P73T(A3U67f6ihRUWsnk46o4(responseObject, CKy22WUDjpUB2EW0mhZ(26592))))
            {
                userTag = new UserTag();
                F8d4sMG4SdtF4FnT3t5(userTag, vPjc2AGjluGbviEMJik(session));
                zYapZBG6OJw0RWETAhg(userTag, kNxOHrGLlMgGbZcZe22(A3U67f6ihRUWsnk46o4(responseObject, CKy22WUDjpUB2EW0mhZ(26646)), Formatting.None, new JsonConverter[] { WCClient.Code.Consts.DateTimeConverter }));
                SettingCacheManager.AddCacheModel<UserTag>(userTag);
                IuG3NcGalmcJShH1p57(result, CKy22WUDjpUB2EW0mhZ(26468), A3U67f6ihRUWsnk46o4(responseObject, CKy22WUDjpUB2EW0mhZ(26646)) == null ? null : SbdUuDLa9BgXrH19TcP(A3U67f6ihRUWsnk46o4(responseObject, CKy22WUDjpUB2EW0mhZ(26646))));
                return;
            }

            bool tokenInvalid = DKxbLcLIIX4O2yxLXeZ(A3U67f6ihRUWsnk46o4(responseObject, CKy22WUDjpUB2EW0mhZ(26610)).ToString(), CKy22WUDjpUB2EW0mhZ(26620));
            if (tokenInvalid)
            {
                m4BlJuGUkAXPOReY8dd();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveWindowState(object sender, EventArgs e)
        {
            bool flag = sOB896GpO6qjJpvuVHO(this) != FormWindowState.Minimized;
            if (flag)
            {
                YQdBO7OAX5 = sOB896GpO6qjJpvuVHO(this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            bool flag = disposing && IHvBxv3n0a != null;
            if (flag)
            {
                KVd2IKGGsuDeGR8GPDW(IHvBxv3n0a);
            }
            LAn1lPGQTMve0QKDW5m(this, disposing);
        }
    }
}
