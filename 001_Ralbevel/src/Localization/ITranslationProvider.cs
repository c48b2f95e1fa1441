using System.Collections.Generic;
using System.Globalization;

namespace Ralbevel.Localization
{
    /// <summary>
    /// A source of translated texts for the languages it has.
    /// </summary>
    public interface ITranslationProvider
    {
        object Translate( string key );

        IList<CultureInfo> Languages { get; }
    }
}
