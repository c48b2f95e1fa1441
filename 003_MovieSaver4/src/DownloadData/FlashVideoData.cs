/*
 * Observable collection of FlashVideo items whose constructor runs a static setup step before
 * passing the new instance to Vector; Copy and Number return fixed flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
namespace DownloadData
{
    public partial class FlashVideoData : ObservableCollection<FlashVideo>
    {
        public FlashVideoData()
        {
            // Translate runs before Vector, so Simple1.Single is called before this instance is
            // handed over.
            Translate();
            Vector(this);
        }
        internal static void Translate()
        {
            Simple1.Single();
        }
        internal static bool Copy()
        {
            return true;
        }
        internal static bool Number()
        {
            return false;
        }
    }
}
