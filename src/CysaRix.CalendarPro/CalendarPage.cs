/*
 * Adds or removes CalendarProWebPart instances on every calendar view of a list, then returns the
 * user to the referring page. Page_Load runs the switch only when the form digest validates.
 * SwitchCalendarPro maps the action query value to EnableCalendar's disable flag. EnableCalendar
 * opens each calendar view page through the shared-scope web part manager. It either deletes every
 * CalendarProWebPart there, or keeps the first, removes the rest and adds one if none exists.
 * SetupCalendarProWebPart binds a part to its view, list and web by ID.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.CalendarPro {
    [CLSCompliant(false)]
    public class CalendarProSwitchPage : LayoutsPageBase {
        protected void Page_Load(object sender, EventArgs e) {
            // switch only on a request that posts this site's form digest
            if (SPUtility.ValidateFormDigest())
                SwitchCalendarPro();

            // redirect to referring page
            string path = Request.UrlReferrer.AbsoluteUri;
            // Reached whether or not the digest validated, so a request without a valid digest
            // changes nothing and only redirects.
            Response.Redirect(path);
        }

        private void SwitchCalendarPro() {
            string action = Request.QueryString["action"];

            // Matching ignores case; any other action value falls through and leaves the list
            // untouched.
            switch (action.ToLower()) {
                case "enable":
                    EnableCalendar(false);
                    break;

                case "disable":
                    EnableCalendar(true);
                    break;
            }
        }

        /// <summary>
        /// The flag is named for the disable case, so "enable" passes false. ListId must be GUID
        /// text, or new Guid throws.
        /// </summary>
        private void EnableCalendar(bool disable) {
            // parse target list
            Guid listId = new Guid(Request.QueryString["ListId"]);
            // the context web belongs to the request: it is not disposed here
            SPWeb web = SPControl.GetContextWeb(HttpContext.Current);
            {
                // The caller's setting is saved so the finally block can restore it even if an
                // update throws.
                bool unsafeFlag = web.AllowUnsafeUpdates;
                try {
                    web.AllowUnsafeUpdates = true;

                    SPList list = web.Lists[listId];
                    foreach (SPView view in list.Views) {
                        // Only views whose type equals "calendar", ignoring case, are edited.
                        if (view.Type.ToLower() == "calendar") {
                            // initialize webpart manager for shared web parts
                            // and parse the existing web parts
                            SPFile viewPage = web.GetFile(view.ServerRelativeUrl);
                            Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager wpm =
                                viewPage.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
                            Microsoft.SharePoint.WebPartPages.SPLimitedWebPartCollection webparts = wpm.WebParts;

                            // load webparts into collections
                            bool enhFound = false;
                            // An index loop is used because parts are deleted during the walk.
                            for (int i = 0; i < webparts.Count; i++) {
                                var wp = webparts[i];
                                if (wp is CalendarProWebPart) {
                                    if (disable) {
                                        wpm.DeleteWebPart(wp);
                                        // The index steps back so the same position is checked
                                        // again next pass: i goes 0, then -1, then 0 again.
                                        i--;
                                        continue;
                                    }

                                    // fix existing one(s)
                                    if (enhFound) {
                                        // The first kept part sets enhFound, so every later
                                        // CalendarProWebPart on this page is deleted.
                                        wpm.DeleteWebPart(wp);
                                        i--;
                                        continue;
                                    }

                                    // Only a closed part is reopened and reconfigured; an open one
                                    // keeps its current IDs and chrome.
                                    if (wp.IsClosed) {
                                        wpm.OpenWebPart(wp);

                                        // setup webpart properties
                                        SetupCalendarProWebPart((CalendarProWebPart)wp, view, list);
                                        wpm.SaveChanges(wp);
                                    }
                                    // Declared inside the view loop, so each calendar view page is
                                    // tracked separately.
                                    enhFound = true;
                                }
                            }

                            // if not disabled and not found, create one
                            if (!disable && !enhFound) {
                                CalendarProWebPart newWP = new CalendarProWebPart();
                                newWP.Title = "CysaRix Enhanced Calendar";

                                // setup webpart properties
                                SetupCalendarProWebPart(newWP, view, list);
                                // The part goes into zone "Main" at index 99, and SaveChanges
                                // persists the properties set above.
                                wpm.AddWebPart(newWP, "Main", 99);
                                wpm.SaveChanges(newWP);
                            }
                        }
                    }
                } finally {
                    // Restores the saved flag whether the edits succeeded or failed.
                    web.AllowUnsafeUpdates = unsafeFlag;
                }
            }
        }

        private void SetupCalendarProWebPart(CalendarProWebPart webpart, SPView view, SPList list) {
            webpart.ViewId = view.ID;
            webpart.ListId = list.ID;
            webpart.WebId = list.ParentWeb.ID;
            // No chrome means the part renders without a title bar or border.
            webpart.ChromeType = System.Web.UI.WebControls.WebParts.PartChromeType.None;
        }
    }
}
