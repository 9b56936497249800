/*
 * Builds client-script descriptors for controls. The host-control constructor also registers the
 * control's UniqueID under "name", while the client-ID constructor adds nothing extra.
 */
using System.Web.UI;

namespace CysaRix.CalendarPro.Common
{
    public class CommonScriptControlDescriptor : ScriptControlDescriptor
    {
        public CommonScriptControlDescriptor(string type, Control ctrlHost)
            : base(type, ctrlHost.ClientID)
        {
            AddProperty("name", ctrlHost.UniqueID);
        }

        public CommonScriptControlDescriptor(string type, string sClientID)
            : base(type, sClientID) {
        }

        /// <summary>
        /// Hides the base method with new so that callers outside the class can get the generated
        /// script.
        /// </summary>
        public new string GetScript()
        {
            return base.GetScript();
        }
    }
}
