/*
 * Most private methods here build a JavaScript snippet by joining a looked-up string, a value from
 * one of four static getters and a closing looked-up string, then run it in the Chromium browser
 * of the form held in X3OJsK8Xiux. HnPJsB4OXd0 sends a request through
 * frmSetting.WeChat_Token_WbHttpRequest, parses the reply as JSON, and records the outcome on a
 * per-call `aka` object. It then queues that object's `enw` method onto the form's UI thread, but
 * only if the form still has a live handle. The remaining static members each wrap one cast,
 * property access or call, so the instance methods work on plain objects. The nested class `ajb`
 * holds a JObject and a reference back to the outer instance.
 */
using System;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Chromium;
using Newtonsoft.Json.Linq;
using WCClient.Forms;
using Newtonsoft.Json;
using WCClient.Code.Common;
using System.Windows.Forms;
using System.IO;

namespace RlAkjhmoCIOfOUlQlN3
{
    partial class LA7bAumYIfvGmTXSet1 : JSObject
    {
        /// <summary>
        /// Runs JavaScript in the form's browser: lookup 42166, then the value from
        /// m84HNetlHSAfcp2l7HBu, then lookup 8204, joined by WIqT9YtlgjmOSyDpChUl. The bool from
        /// ExecuteJavascript is discarded, so a failed run goes unnoticed here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void oviJBk9Swrx()
        {
            // hYJma6tl9q1IskFb6keg casts X3OJsK8Xiux to WinFormium, so this throws
            // InvalidCastException if the field holds any other type. No catch is present, so the
            // exception reaches the caller.
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void mDEJBIq01ew()
        {
            // Same script shape and middle getter as oviJBk9Swrx, so both methods send identical
            // text each time they are called.
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EkGJB77EekC()
        {
            // Uses a different first piece (lookup 116458) and takes the middle value from
            // etmx98tlZN9wMMC2v31P. The closing piece is the same lookup 8204 that every method
            // here uses.
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(116458), etmx98tlZN9wMMC2v31P(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void tqMJBTY1HcP()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void dYFJB3q80tZ()
        {
            // The middle value comes from ii7V2UtldKUCAA1saJiJ; the opening and closing lookups
            // match the m84HNetlHSAfcp2l7HBu variants.
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), ii7V2UtldKUCAA1saJiJ(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void TioJBmR4fgq()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), ii7V2UtldKUCAA1saJiJ(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void y9NJBz5Oooj()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), ii7V2UtldKUCAA1saJiJ(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Wa8JsMkbJKY()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), ii7V2UtldKUCAA1saJiJ(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void A9uJsJdE3f2()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), ii7V2UtldKUCAA1saJiJ(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void iSmJs4DYlSJ()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), ii7V2UtldKUCAA1saJiJ(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void nFhJsvJTYbA()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void gnnJsNXqZ5g()
        {
            // Lookup 116458 followed by the zesL0rtl7L8OIZNewnyV value, the only method here that
            // uses that getter.
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(116458), zesL0rtl7L8OIZNewnyV(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void vH3JsarunM2()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void V2mJsjA1hDZ()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void KRhJsLhrgTW()
        {
            // Same inputs as EkGJB77EekC, so the two produce the same script.
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(116458), etmx98tlZN9wMMC2v31P(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void QC3JsSQ07hS()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void kJtJsW0EfJv()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), ii7V2UtldKUCAA1saJiJ(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Kd7JsfDhSCF()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), ii7V2UtldKUCAA1saJiJ(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FCeJsonj0Ku()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void YHeJsCx5wej()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RmqJs2wG9F6()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void N3YJsPrXo7V()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AktJsUEIAbm()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void fK1JsXOAcLm()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HnPJsB4OXd0()
        {
            // Any exception in the request, the parse or the dispatch is caught below and logged,
            // so the method never throws to its caller.
            try
            {
                // Allocates a fresh state object for each call. Its `enw` method is later queued
                // as the UI-thread callback, so every field it reads must be set before the
                // BeginInvoke below.
                LA7bAumYIfvGmTXSet1.aka state = new LA7bAumYIfvGmTXSet1.aka();
                state.env = this;
                // success starts false and only flips to true on the branch below, so any early
                // return or exception leaves it false.
                state.success = false;

                JObject data = new JObject();
                // The cast to frmSetting throws InvalidCastException if X3OJsK8Xiux is another
                // type; the catch handles that. The request carries an empty JObject and an empty
                // string as its last argument.
                string weChat_data = ((WCClient.Forms.frmSetting)X3OJsK8Xiux).WeChat_Token_WbHttpRequest((string)v1n9EDtlC2irEnCVEIfp(148462), data, "");
                string message = string.Empty;
                // JsonConvert.DeserializeObject returns a JArray or a JValue for non-object JSON,
                // and `as JObject` turns those into null. For example, a reply of "[1,2]" yields
                // null here.
                state.jData = VaqKc7tl3YeiSItvYn0r(weChat_data) as JObject;
                // A reply that is not a JSON object ends the call silently: nothing is logged and
                // no callback is queued.
                if (state.jData == null)
                {
                    return;
                }

                // MbUjRZtllTDQ0lvwcyOG returns null when the key is absent, and that null is
                // passed straight to Check_Bool. success becomes true only when Check_Bool returns
                // false for the value under key 26832.
                if (!xjpuuRtl5G5QP2gMps3G(MbUjRZtllTDQ0lvwcyOG(state.jData, v1n9EDtlC2irEnCVEIfp(26832))))
                {
                    state.success = true;
                }
                else
                {
                    // This branch reads a second key (26850) through Check_String into a local.
                    // The local is not copied onto the state object.
                    message = (string)mf2SoJtloyha72flLV1F(MbUjRZtllTDQ0lvwcyOG(state.jData, v1n9EDtlC2irEnCVEIfp(26850)));
                }

                // Control.BeginInvoke throws InvalidOperationException when the handle is missing,
                // and a disposed form cannot run the callback. Returning here skips the UI update
                // in both cases instead of raising an error.
                if (!OQOrDFtlKCC9skTReVgl(X3OJsK8Xiux) || xsVBeGtl4ZMjX4yC5Q0G(X3OJsK8Xiux))
                {
                    return;
                }
                // BeginInvoke queues state.enw to run later on the form's UI thread and returns at
                // once, so this method does not wait for the callback.
                hCbRpTtlbI7RTxTFlZeZ(X3OJsK8Xiux, new System.Action(state.enw));
            }
            catch (System.Exception e)
            {
                // The log text is lookup 150022 followed by e.ToString(), so the stack trace is
                // included.
                whDU3TtlsaZrpBGhvSVf(CVlXeZtlqTZXiDmZdvu8(v1n9EDtlC2irEnCVEIfp(150022), e.ToString()));
            }
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void osBJssjbJ0y()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void pGRJsZs9hsQ()
        {
            UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(X3OJsK8Xiux), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), m84HNetlHSAfcp2l7HBu(), v1n9EDtlC2irEnCVEIfp(8204)));
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ikeV7utlkrtBisSoAiR9()
        {
            // Forwards with no arguments to a static method of another type and returns nothing.
            f51TEHmdq7IybraixWM.rp7A0Mm4cPcI1dQTUpQ.SSvpdFSzHq3XJ();
        }

        /// <summary>
        /// Resolves an integer key to an object, which every caller in this file casts to string.
        /// The same key always goes to the same lookup, for example 8204 as the closing piece of
        /// each script.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object v1n9EDtlC2irEnCVEIfp(int a)
        {
            return pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(a);
        }
        /// <summary>
        /// Casts `a` to JSObject, registers a function under the name in `b`, and returns the
        /// result as object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object RK0wBTtlTGvhWJhx9yst(object a, object b) => ((Chromium.WebBrowser.JSObject)a).AddFunction((string)b);
        /// <summary>
        /// Subscribes handler `b` to the Execute event of JSFunction `a`. Each call adds another
        /// subscription, so calling it twice with the same handler makes that handler run twice per
        /// execution.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void lG1tGntlL7CCmr9xl15P(object a, object b) => ((Chromium.WebBrowser.JSFunction)a).Execute += (Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler)b;
        /// <summary>
        /// Returns a constant, independent of any state.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool eX0hcgtlGwyZIe38griR() => true;
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool tAbrWGtlfmI4HD0TBXSD() => false;
        /// <summary>
        /// Returns the Arguments of V8 execute event args, typed as object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object G1Aa8ItlWllx4kCnKeRK(object a) => ((Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs)a).Arguments;
        /// <summary>
        /// Starts the Action asynchronously with callback `b` and state `c`, returning the
        /// IAsyncResult as object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object tEI0QHtlaYkxafUKaZ8b(object a, object b, object c) => ((System.Action)a).BeginInvoke((System.AsyncCallback)b, c);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CVlXeZtlqTZXiDmZdvu8(object a, object b)
        {
            return (string)a + (string)b;
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void whDU3TtlsaZrpBGhvSVf(object a)
        {
            WCClient.Code.Common.LogHelper.Log((string)a);
        }
        /// <summary>
        /// Newtonsoft's string indexer on JObject returns null for a missing key instead of
        /// throwing, which is what callers here receive in that case.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object MbUjRZtllTDQ0lvwcyOG(object a, object b) => ((Newtonsoft.Json.Linq.JObject)a)[(string)b];
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object mf2SoJtloyha72flLV1F(object a)
        {
            return WCClient.Code.Common.CheckData.Check_String(a);
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool JAshPktlJADpJ6s5HKyT(object a)
        {
            return string.IsNullOrEmpty((string)a);
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object dZtyxTtlRsdt8ZiqhX03()
        {
            return JWDidyuifBELjAto6R.f20XC0ANxw13CF3f3e.pQfWtthAIp();
        }
        /// <summary>
        /// Sets the FileDialog filter from `b`. WinForms rejects a filter string that does not have
        /// the expected "description|pattern" pairs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void zJNRxHtlisVByoa18TRd(object a, object b) => ((System.Windows.Forms.FileDialog)a).Filter = (string)b;
        /// <summary>
        /// Shows the dialog modally and returns the user's choice, such as OK or Cancel.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Windows.Forms.DialogResult R6H8fgtlVZSepDq8cxUS(object a) => ((System.Windows.Forms.CommonDialog)a).ShowDialog();
        /// <summary>
        /// Returns the chosen path; before a successful ShowDialog this is normally the empty
        /// string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object FaHxMltlrAL3sj1Zjm4H(object a) => ((System.Windows.Forms.FileDialog)a).FileName;
        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the file does not exist.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long Ua3QwPtlPc6EhPM1Cfyh(object a) => ((System.IO.FileInfo)a).Length;
        /// <summary>
        /// Gets the browser core of a WinFormium form; every script-running method in this file
        /// goes through it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object hYJma6tl9q1IskFb6keg(object a) => ((Net.HtmlUI.WinFormium)a).Chromium;
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object eegqgltlEZaBNaNfnEqh()
        {
            return JWDidyuifBELjAto6R.f20XC0ANxw13CF3f3e.BexLqG8ciB();
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object WIqT9YtlgjmOSyDpChUl(object a, object b, object c)
        {
            return (string)a + (string)b + (string)c;
        }
        /// <summary>
        /// Runs the script in `b` in browser core `a` and returns ExecuteJavascript's bool
        /// unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool UTojsvtlyyb4RCCVD52g(object a, object b) => ((Chromium.WebBrowser.BrowserCore)a).ExecuteJavascript((string)b);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool JbLsd9tlN6FGBj7vfpdh(object a, object b)
        {
            return (string)a == (string)b;
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ECUmEvtlS6orSpJrkYCB()
        {
            return JWDidyuifBELjAto6R.f20XC0ANxw13CF3f3e.Y7rS1Wj3Yt();
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object m84HNetlHSAfcp2l7HBu()
        {
            return VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.Wt6CUMSOhR();
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object etmx98tlZN9wMMC2v31P()
        {
            return VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.iaQCBsJD0y();
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ii7V2UtldKUCAA1saJiJ()
        {
            return VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.hY4CYvYg6N();
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object zesL0rtl7L8OIZNewnyV()
        {
            return VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.kMmoO9BJvG();
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object VaqKc7tl3YeiSItvYn0r(object a)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject((string)a);
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool xjpuuRtl5G5QP2gMps3G(object a)
        {
            return WCClient.Code.Common.CheckData.Check_Bool(a);
        }
        /// <summary>
        /// True once the control's window handle exists; it turns false again if the handle is
        /// destroyed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool OQOrDFtlKCC9skTReVgl(object a) => ((System.Windows.Forms.Control)a).IsHandleCreated;
        /// <summary>
        /// True after Dispose has run on the control.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool xsVBeGtl4ZMjX4yC5Q0G(object a) => ((System.Windows.Forms.Control)a).IsDisposed;
        /// <summary>
        /// Queues the delegate on the control's UI thread and returns the IAsyncResult as object;
        /// callers here ignore it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object hCbRpTtlbI7RTxTFlZeZ(object a, object b) => ((System.Windows.Forms.Control)a).BeginInvoke((System.Delegate)b);
        
        private sealed partial class ajb
        {
            /// <summary>
            /// Holds a JObject alongside a reference back to the outer instance, so code using this
            /// object can reach both.
            /// </summary>
            public Newtonsoft.Json.Linq.JObject data;
            public LA7bAumYIfvGmTXSet1 elt;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ajb()
            {
                // The constructor calls a parameterless helper first, then passes the new instance
                // to zRuYDPGg77qDlsxIC3sL before it returns.
                qikBjuGgdyPhokd5Xolx();
                zRuYDPGg77qDlsxIC3sL(this);
            }
        }
    }
}
