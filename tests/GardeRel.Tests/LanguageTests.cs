/*
 * Checks that Language.Equals is true only for another Language with the same ENhLanguage value,
 * and false both for a different value and for an object that is not a Language.
 */
using LanguageManager;
using LanguageManagerCOMLib;
using Xunit;

namespace GardeRel.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void ALanguageEqualsOnlyALanguageOfTheSameValue()
        {
            var english = new Language(ENhLanguage.ENH_ENGLISH);

            Assert.True(english.Equals(new Language(ENhLanguage.ENH_ENGLISH)));
            Assert.False(english.Equals(new Language(ENhLanguage.ENH_FRENCH)));
            Assert.False(english.Equals(new object()));
        }
    }
}
