/*
 * Registers embedded client scripts and inline CSS for a host control's page. Callers pick scripts
 * through EResourceScript flags. Each flag maps to a file name, which
 * RegisterCommonClientScriptResource prefixes with the resource root before passing it to
 * RegisterScriptResource. That method adds the script through the page's ScriptManager if one
 * exists, and through ClientScript otherwise. The host is captured at construction but its Page is
 * read only when registering, so it must be on a page by then.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace CysaRix.CalendarPro.Common {
    public class WebResourceManager {
        /// <summary>
        /// The default set holds only JQuery, so RegisterStandardCommonScriptSet never adds the
        /// move manager script.
        /// </summary>
        private const EResourceScript c_eDefaultScriptResources = EResourceScript.JQuery;
        private const string c_sDefaultScriptJQueryLink = "jquery.js";
        private const string c_sDefaultScriptMoveManagerLink = "abmovemgr.js";
        private const string c_sDefaultScriptResourceRoot = "CysaRix.CalendarPro.Common.Scripts";

        private Control host;

        public WebResourceManager(Control host) {
            this.host = host;
        }

        public EResourceScript DefaultScriptResources {
            get {
                return c_eDefaultScriptResources;
            }
        }

        public void           RegisterStandardCommonScriptSet() {
            RegisterCommonScriptSet(DefaultScriptResources);
        }

        public void           RegisterCommonScriptSet(EResourceScript eResourceBitMask) {
            // Each flag is tested on its own: a mask of 3 registers jquery.js, then abmovemgr.js,
            // while the Debug bit matches no branch.
            if ((eResourceBitMask & EResourceScript.JQuery) != 0) {
                RegisterCommonClientScriptResource(c_sDefaultScriptJQueryLink);
            }

            if ((eResourceBitMask & EResourceScript.MoveManager) != 0) {
                RegisterCommonClientScriptResource(c_sDefaultScriptMoveManagerLink);
            }
        }

        public void RegisterScriptResource(string resourceName, System.Type type) {
            ScriptManager scriptmgr = ScriptManager.GetCurrent(host.Page);
            if (scriptmgr != null) {
                // The reference names both the resource and the assembly that embeds it, taken
                // from the passed type.
                var reference = new ScriptReference(resourceName, type.Assembly.FullName);
                scriptmgr.Scripts.Add(reference);
            } else {
                // Without a ScriptManager, ClientScript locates the embedded resource through the
                // type's assembly.
                host.Page.ClientScript.RegisterClientScriptResource(type, resourceName);
            }
        }

        public void RegisterCssString(Control ctrl, string cssText) {
            // If the page has no server-side head, the style element is appended to the given
            // control instead.
            Control head = ctrl.Page.Header != null ? ctrl.Page.Header : ctrl;
            HtmlGenericControl styleTag = new HtmlGenericControl("style");
            styleTag.Attributes["type"] = "text/css";
            styleTag.InnerHtml = cssText;
            head.Controls.Add(styleTag);
        }

        private void RegisterCommonClientScriptResource(string fileName) {
            // For example, "jquery.js" becomes "CysaRix.CalendarPro.Common.Scripts.jquery.js",
            // resolved against this class's assembly.
            string scriptResourceName = string.Format("{0}.{1}", c_sDefaultScriptResourceRoot, fileName);
            RegisterScriptResource(scriptResourceName, typeof(WebResourceManager));
        }
    }
}
