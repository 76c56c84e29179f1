/*
 * Tests the requests MainContentViewModel sends to its host. Each test attaches a Host that routes
 * requests to a Recorder, which logs every load and save as text. The tests check that "standard"
 * loads at start and that choosing a name loads it. They also check how saving treats a listed
 * name, a new name and a blank one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dwg.UI.ViewModels;
using Fusion;
using Xunit;

namespace Dwg.UIFeature.Tests
{
    public class MainContentViewModelTests
    {
        /// <summary>
        /// Answers the view model's requests through Fusion's Host, as App does, and records them.
        /// </summary>
        public class Recorder
        {
            public readonly List<string> Requests = new List<string>();

            public void LoadAttributes(string attributeFile)
            {
                Requests.Add("load " + attributeFile);
            }

            public void SaveAttrib()
            {
                Requests.Add("save");
            }
        }

        private readonly Recorder recorder = new Recorder();

        private MainContentViewModel Start(params string[] attributeFiles)
        {
            var viewModel = new MainContentViewModel(new ObservableCollection<string>(attributeFiles));
            // Host calls the Recorder method named like each request's delegate type, so
            // Recorder's method names must match App's.
            viewModel.Attach(new Host(recorder));
            return viewModel;
        }

        [Fact]
        public void StandardLoadsAtStartAndAChosenNameLoads()
        {
            var viewModel = Start("other", "standard");
            viewModel.AttributeFile = "other";

            Assert.Equal(new[] { "load standard", "load other" }, recorder.Requests);
        }

        [Fact]
        public void SavingReusesTheListedSpellingAndLoadsNothing()
        {
            var viewModel = Start("first", "standard");
            // Drops the load made at start, so only the requests from saving are checked.
            recorder.Requests.Clear();
            // Differs from the listed "standard" only in case; the test expects the listed
            // spelling to be kept and no entry to be added.
            viewModel.SaveFileText = "Standard";
            viewModel.SaveAttributes(null);

            Assert.Equal(new[] { "first", "standard" }, viewModel.AttributeFiles);
            Assert.Equal("standard", viewModel.AttributeFile);
            Assert.Equal(new[] { "save" }, recorder.Requests);
        }

        [Fact]
        public void NewNameIsAddedAndBlankNameIsNotValid()
        {
            var viewModel = Start("first");
            viewModel.SaveFileText = "second";
            Assert.True(viewModel.IsSaveNameValid);
            viewModel.SaveAttributes(null);
            // Set after the save, so this whitespace-only name affects only IsSaveNameValid.
            viewModel.SaveFileText = "  ";

            Assert.Equal(new[] { "first", "second" }, viewModel.AttributeFiles);
            Assert.False(viewModel.IsSaveNameValid);
            Assert.Equal(new[] { "save" }, recorder.Requests);
        }
    }
}
