/*
 * On activation, creates a list on the feature's parent site from a site list template and seeds
 * it with seven sample announcement items. FeatureActivated resolves the site, looks up the
 * template, and returns early if the list already exists. Otherwise it adds the list, reopens it
 * by its id and passes it to e_addSampleAnnouncement once per sample. The list must exist before
 * any item is added, and each item is saved by its own Update call.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

namespace Easy.Announcement.Features.SampleFeature
{
    /// <summary>
    /// This class handles the event raised during feature activation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("74e909fc-65c1-4713-a0cd-16e2996dd6fa")]
    public class SampleFeatureEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Runs each time the feature is activated on a site; a reactivation finds the list from the
        /// first one and keeps it as it is.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The as-cast gives null when the feature's parent is not an SPWeb, and the next line
            // then dereferences that null.
            SPWeb web = properties.Feature.Parent as SPWeb;

            // The template is looked up by its display name before the existence check, so the
            // lookup also runs on a reactivation. The same name is used as the list title below.
            SPListTemplate template = web.ListTemplates["Easy Announcement"];

            // Lists.Add throws if a list with this title already exists on the site, so a
            // reactivation keeps the list that the first one created, samples included.
            if (web.Lists.TryGetList("Easy Announcement") != null)
                return;
            // Lists.Add takes the title, the description and the template, and returns only the
            // new list's Guid.
            Guid announcementListId = web.Lists.Add("Easy Announcement", "Sample easy announcement list", template);

            // Reopens the list by that Guid, since items can only be added through an SPList
            // object.
            SPList announcementList = web.Lists[announcementListId];

            // Every sample shares the same placeholder summary and differs only in title, image,
            // category and dates. This one, for example, publishes on 1 Jan 2015 and expires on 1
            // Jan 2020. The DateTime values carry no time zone, so they are stored as given.
            e_addSampleAnnouncement(announcementList, "US Dollar - Appreciate or Depreciate?", "<img alt='' src='/_layouts/15/images/Easy.Announcement/sample/dreamstimefree_280422.jpg' style='BORDER&#58;0px solid;' />", "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Nam condimentum dui eget enim mattis egestas. In ac accumsan enim. Nullam nec dictum mauris. Donec bibendum pellentesque nulla. Nam non ex mi. Nulla placerat ut lacus in ornare. Pellentesque at vehicula odio. Nullam neque lorem, convallis ut leo eget, aliquam rutrum lacus.", "Corporate Events", new DateTime(2015, 1, 1), new DateTime(2020, 1, 1));
            e_addSampleAnnouncement(announcementList, "More hospital beds to be added even as primary care sector is strengthened", "<img alt='' src='/_layouts/15/images/Easy.Announcement/sample/dreamstimefree_280835.jpg' style='BORDER&#58;0px solid;' />", "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Nam condimentum dui eget enim mattis egestas. In ac accumsan enim. Nullam nec dictum mauris. Donec bibendum pellentesque nulla. Nam non ex mi. Nulla placerat ut lacus in ornare. Pellentesque at vehicula odio. Nullam neque lorem, convallis ut leo eget, aliquam rutrum lacus.", "Training", new DateTime(2015, 1, 1), new DateTime(2020, 1, 1));
            e_addSampleAnnouncement(announcementList, "1 dead in crash involving Metra, vehicle", "<img alt='' src='/_layouts/15/images/Easy.Announcement/sample/dreamstimefree_282574.jpg' style='BORDER&#58;0px solid;' />", "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Nam condimentum dui eget enim mattis egestas. In ac accumsan enim. Nullam nec dictum mauris. Donec bibendum pellentesque nulla. Nam non ex mi. Nulla placerat ut lacus in ornare. Pellentesque at vehicula odio. Nullam neque lorem, convallis ut leo eget, aliquam rutrum lacus.", "Staff Benefit", new DateTime(2015, 1, 1), new DateTime(2021, 1, 1));
            e_addSampleAnnouncement(announcementList, "Oracle lawyer says Google's Android generated $31 bln revenue", "<img alt='' src='/_layouts/15/images/Easy.Announcement/sample/dreamstimefree_284631.jpg' style='BORDER&#58;0px solid;' />", "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Nam condimentum dui eget enim mattis egestas. In ac accumsan enim. Nullam nec dictum mauris. Donec bibendum pellentesque nulla. Nam non ex mi. Nulla placerat ut lacus in ornare. Pellentesque at vehicula odio. Nullam neque lorem, convallis ut leo eget, aliquam rutrum lacus.", "Corporate Events", new DateTime(2015, 2, 1), new DateTime(2021, 2, 1));
            // Publish and expiry dates vary between samples, with expiries from 2018 to 2021, so
            // the items span a range of date windows.
            e_addSampleAnnouncement(announcementList, "Statue of Lenin pulled down in Ukraine's Kharkiv", "<img alt='' src='/_layouts/15/images/Easy.Announcement/sample/dreamstimefree_284980.jpg' style='BORDER&#58;0px solid;' />", "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Nam condimentum dui eget enim mattis egestas. In ac accumsan enim. Nullam nec dictum mauris. Donec bibendum pellentesque nulla. Nam non ex mi. Nulla placerat ut lacus in ornare. Pellentesque at vehicula odio. Nullam neque lorem, convallis ut leo eget, aliquam rutrum lacus.", "Promotion", new DateTime(2015, 1, 1), new DateTime(2018, 1, 1));
            e_addSampleAnnouncement(announcementList, "Child Growth and Development", "<img alt='' src='/_layouts/15/images/Easy.Announcement/sample/dreamstimefree_286390.jpg' style='BORDER&#58;0px solid;' />", "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Nam condimentum dui eget enim mattis egestas. In ac accumsan enim. Nullam nec dictum mauris. Donec bibendum pellentesque nulla. Nam non ex mi. Nulla placerat ut lacus in ornare. Pellentesque at vehicula odio. Nullam neque lorem, convallis ut leo eget, aliquam rutrum lacus.", "Staff Benefit", new DateTime(2015, 1, 1), new DateTime(2018, 1, 1));
            // The last sample has the latest publish date, 1 Apr 2015, and expires on 1 Jan 2018.
            e_addSampleAnnouncement(announcementList, "On board a ghost ship", "<img alt='' src='/_layouts/15/images/Easy.Announcement/sample/dreamstimefree_288189.jpg' style='BORDER&#58;0px solid;' />", "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Nam condimentum dui eget enim mattis egestas. In ac accumsan enim. Nullam nec dictum mauris. Donec bibendum pellentesque nulla. Nam non ex mi. Nulla placerat ut lacus in ornare. Pellentesque at vehicula odio. Nullam neque lorem, convallis ut leo eget, aliquam rutrum lacus.", "Workspace Safety", new DateTime(2015, 4, 1), new DateTime(2018, 1, 1));
        }

        /// <summary>
        /// Writes one announcement item and saves it at once. It assumes the list carries fields
        /// with the internal names used below, which this code relies on the template to provide.
        /// </summary>
        private void e_addSampleAnnouncement(SPList list,
            string title,
            string img,
            string summary,
            string cat,
            DateTime pub,
            DateTime exp)
        {
            // AddItem only builds the item in memory, and nothing is written to the list until
            // Update runs.
            SPListItem item = list.AddItem();

            item["Title"] = title;
            // The image is stored as raw HTML markup, with the colon in the style attribute
            // entity-encoded as &#58;.
            item["PublishingRollupImage"] = img;
            item["Summary"] = summary;
            // The category is written as the plain string passed in.
            item["EasyCategory"] = cat;
            // The publish and expiry dates go into two separate fields, and nothing here checks
            // that the publish date comes before the expiry date.
            item["PublishDate"] = pub;
            item["ExpiryDate"] = exp;

            // Each call commits its item on its own. If a later call fails, the items already
            // written stay in the list, and the early return in FeatureActivated then blocks a
            // rerun from adding the missing ones.
            item.Update();
        }
    }
}
