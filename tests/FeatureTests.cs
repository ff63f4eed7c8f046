/*
 * Runs the feature receiver against an in-memory web built from the project's list definition. It
 * checks that activation creates the Easy Announcement list with seven samples whose categories
 * are all among the field's choices, and that activating again adds nothing. It also checks that
 * the Published view's query drops an item dated tomorrow and puts the expected two samples first.
 */
using System;
using System.IO;
using System.Linq;
using Easy.Announcement.Features.SampleFeature;
using Microsoft.SharePoint;
using Xunit;

namespace Easy.Announcement.Tests
{
    public class FeatureTests
    {
        /// <summary>
        /// Each test builds a web of its own, so items one test adds never reach another; the path
        /// climbs four levels from the test output folder to the source tree's Schema.xml.
        /// </summary>
        private static SPWeb ActivatedWeb()
        {
            var web = new SPWeb(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/EasyAnnouncement/Schema.xml"));
            new SampleFeatureEventReceiver().FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = web } });
            return web;
        }

        [Fact]
        public void ActivationCreatesTheListWithItsSamplesOnce()
        {
            var web = ActivatedWeb();

            var list = web.Lists.TryGetList("Easy Announcement");
            // An empty SPQuery has a null Query, so GetItems parses an empty Query element and
            // returns every saved item in the order added.
            var items = list.GetItems(new SPQuery()).Cast<SPListItem>().ToList();
            var choices = ((SPFieldChoice)list.Fields.TryGetFieldByStaticName("EasyCategory")).Choices;
            Assert.Equal(7, items.Count);
            Assert.All(items, item => Assert.Contains((string)item["EasyCategory"], choices.Cast<string>()));

            // Reactivation keeps the list as it is.
            new SampleFeatureEventReceiver().FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = web } });
            // An unchanged count also shows the second activation didn't call Lists.Add again,
            // since Lists.Add throws on a title that exists already.
            Assert.Equal(7, list.GetItems(new SPQuery()).Cast<SPListItem>().Count());
        }

        [Fact]
        public void PublishedViewLeavesOutFutureItemsAndPutsTheNewestFirst()
        {
            var list = ActivatedWeb().Lists["Easy Announcement"];
            var future = list.AddItem();
            future["Title"] = "Tomorrow";
            future["PublishDate"] = DateTime.Today.AddDays(1);
            // Update is what saves the item into the list; without it GetItems would never see the
            // item, and the filter would go untested.
            future.Update();

            var titles = list.GetItems(new SPQuery { Query = list.Views["Published"].Query }).Cast<SPListItem>().Select(i => (string)i["Title"]).ToList();
            // Seven means the item dated tomorrow was dropped while every sample stayed.
            Assert.Equal(7, titles.Count);
            Assert.Equal(new[] { "On board a ghost ship", "Oracle lawyer says Google's Android generated $31 bln revenue" }, titles.Take(2));
        }
    }
}
