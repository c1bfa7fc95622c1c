using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class TextTests : IDisposable
    {
        public TextTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        [Fact]
        public void LocalizationLoadsTheShippedCsvOnALocaleChangeAndAnswersById()
        {
            Host.Build<PlatformSystem>();
            LocalizationSystem localization = Host.Build<LocalizationSystem>(l =>
            {
                l.fallbackLanguage = SystemLanguage.English;
                l.AllLocalizations = new List<LocalizationData>
                {
                    new LocalizationData { language = SystemLanguage.English, fileName = "Localization.csv", items = new List<LocalizationItem>() },
                    new LocalizationData { language = SystemLanguage.Spanish, fileName = "Localization.csv", items = new List<LocalizationItem>() },
                };
            });
            int changes = 0;
            localization.localeChanged += () => changes++;

            localization.SetCurrentLocale(SystemLanguage.Spanish);
            Assert.Equal(SystemLanguage.Spanish, localization.GetCurrentLocale());
            Assert.Equal(1, changes);
            Assert.Equal("Play", localization.GetLocalizedString(new ObjectId("MENU_PLAY")));
            Assert.Equal("Quit", localization.GetLocalizedString(new ObjectId("MENU_QUIT")));

            localization.SetCurrentLocale(SystemLanguage.Spanish);
            localization.SetLocaleFromSaveState(SystemLanguage.Unknown);
            Assert.Equal(1, changes);
            Assert.Null(localization.GetLocalizedString(new ObjectId("NO_SUCH_TEXT")));
        }
    }
}
