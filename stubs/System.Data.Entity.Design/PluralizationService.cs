/*
 * Stand-in for the .NET Framework's System.Data.Entity.Design (not shipped with Mono): the
 * pluralization service the server client names its entity sets with. The English plural comes
 * from the Humanizer.Core package.
 */
using System;
using System.Globalization;
using Humanizer;

namespace System.Data.Entity.Design.PluralizationServices
{
    public abstract class PluralizationService
    {
        public static PluralizationService CreateService(CultureInfo culture)
        {
            // Humanizer's vocabulary is the English one, as the framework's only service is.
            if (culture.TwoLetterISOLanguageName != "en")
                throw new NotImplementedException("Only English is pluralized");
            return new EnglishPluralizationService();
        }

        public abstract string Pluralize(string word);

        private class EnglishPluralizationService : PluralizationService
        {
            public override string Pluralize(string word)
            {
                return word.Pluralize(false);
            }
        }
    }
}
