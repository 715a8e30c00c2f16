using System;
using Xamarin.Essentials;
using Xunit;

namespace WorkOrder.Tests
{
    // The stand-in libraries: what the app stores must still be there after a restart.
    public class StubLibrariesTests
    {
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
