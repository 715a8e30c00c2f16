using System;
using System.Collections.Generic;
using WorkOrder.Model;
using Xamarin.Essentials;
using Xunit;

namespace WorkOrder.Tests
{
    // The stand-in libraries: [Reactive] properties notify and run their hooks; what the app stores must
    // still be there after a restart.
    public class StubLibrariesTests
    {
        [Fact]
        public void ReactivePropertyRaisesPropertyChangedAndRunsItsHook()
        {
            var item = new EditWoItem();
            var raised = new List<string>();
            string typed = null;
            item.TextChanged = text => typed = text;
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            item.Text = "fix the pump";
            item.Text = "fix the pump";   // the same value raises nothing

            Assert.Equal(new[] { "Text" }, raised);
            Assert.Equal("fix the pump", typed);   // OnTextChanged ran
        }

        [Fact]
        public void PreferencesSurviveAReloadFromTheirFile()
        {
            var key = "test-" + Guid.NewGuid().ToString("N");
            Preferences.Set(key, "ann", "rwo-fcm");
            Preferences.Set(key, true, "APP_LIFE");
            try
            {
                Preferences.Load();   // as a newly started app: only the file is left
                Assert.Equal("ann", Preferences.Get(key, "", "rwo-fcm"));
                Assert.True(Preferences.Get(key, false, "APP_LIFE"));
                Assert.Equal("none", Preferences.Get(key, "none", null));
            }
            finally
            {
                Preferences.Set(key, null, "rwo-fcm");
                Preferences.Set(key, null, "APP_LIFE");   // a null value removes the key
            }
        }
    }
}
