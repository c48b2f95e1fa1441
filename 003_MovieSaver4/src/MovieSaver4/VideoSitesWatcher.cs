/*
 * Holds a search switch, a download switch and a date for each of fourteen video portals.
 * IsPortalSearchable and IsPortalDownloadable take a free-form portal name, lowercase it and pick
 * a portal by the first substring match in a fixed order, then return that portal's flag. Names
 * that match nothing give false. All flags start true, and callers turn a portal off by writing
 * the public fields directly.
 */
using System;
using System.Linq;

namespace MovieSaver4
{
    public class VideoSitesWatcher
    {
        /// <summary>
        /// The order of the checks decides ties: "Yahoo YouTube" lowercases to "yahoo youtube",
        /// which matches "yahoo" before "youtube" and so returns search_Yahoo. A null name throws
        /// on ToLower before any check runs.
        /// </summary>
        public bool IsPortalSearchable(string portalname)
        {
            string tPortal = portalname.ToLower();

            if (tPortal.Contains("blip")) return search_BlipTV;
            else if (tPortal.Contains("clipfish")) return search_Clipfish;
            else if (tPortal.Contains("dailymotion")) return search_Dailymotion;
            else if (tPortal.Contains("google")) return search_GoogleVideo;
            else if ((tPortal.Contains("ifilm")) || (tPortal.Contains("spike"))) return search_iFilm;
            else if (tPortal.Contains("metacafe")) return search_Metacafe;
            else if (tPortal.Contains("myspace")) return search_MySpace;
            else if (tPortal.Contains("vimeo")) return search_Vimeo;
            else if (tPortal.Contains("myvideo")) return search_MyVideo;
            else if (tPortal.Contains("nico")) return search_NicoVideo;
            else if (tPortal.Contains("sevenload")) return search_Sevenload;
            else if (tPortal.Contains("yahoo")) return search_Yahoo;
            else if (tPortal.Contains("youtube")) return search_YouTube;
            else if (tPortal.Contains("mediathek")) return search_MT;
            else return false;
        }
        /// <summary>
        /// Uses the same substrings in the same order as IsPortalSearchable, so a given name
        /// resolves to the same portal in both lookups. Only the load_ flag is returned here.
        /// </summary>
        public bool IsPortalDownloadable(string portalname)
        {
            string tPortal = portalname.ToLower();

            if (tPortal.Contains("blip")) return load_BlipTV;
            else if (tPortal.Contains("clipfish")) return load_Clipfish;
            else if (tPortal.Contains("dailymotion")) return load_Dailymotion;
            else if (tPortal.Contains("google")) return load_GoogleVideo;
            else if ((tPortal.Contains("ifilm")) || (tPortal.Contains("spike"))) return load_iFilm;
            else if (tPortal.Contains("metacafe")) return load_Metacafe;
            else if (tPortal.Contains("myspace")) return load_MySpace;
            else if (tPortal.Contains("vimeo")) return load_Vimeo;
            else if (tPortal.Contains("myvideo")) return load_MyVideo;
            else if (tPortal.Contains("nico")) return load_NicoVideo;
            else if (tPortal.Contains("sevenload")) return load_Sevenload;
            else if (tPortal.Contains("yahoo")) return load_Yahoo;
            else if (tPortal.Contains("youtube")) return load_YouTube;
            else if (tPortal.Contains("mediathek")) return load_MT;
            else return false;
        }
        /// <summary>
        /// Each portal has a search_ flag, a load_ flag and a fixDate_ field. The flags begin true,
        /// so any recognised portal is searchable and downloadable until a caller clears its flag.
        /// </summary>
        public bool search_BlipTV = true, load_BlipTV = true;
        /// <summary>
        /// Each fixDate_ field is set to the local time when the instance is created, and nothing
        /// in this class reads it.
        /// </summary>
        public DateTime fixDate_BlipTV = DateTime.Now;
        public bool search_Clipfish = true, load_Clipfish = true;
        public DateTime fixDate_Clipfish = DateTime.Now;
        public bool search_Dailymotion = true, load_Dailymotion = true;
        public DateTime fixDate_DailyMotion = DateTime.Now;
        public bool search_GoogleVideo = true, load_GoogleVideo = true;
        public DateTime fixDate_GoogleVideo = DateTime.Now;
        public bool search_iFilm = true, load_iFilm = true;
        public DateTime fixDate_iFilm = DateTime.Now;
        public bool search_Metacafe = true, load_Metacafe = true;
        public DateTime fixDate_Metacafe = DateTime.Now;
        public bool search_MySpace = true, load_MySpace = true;
        public DateTime fixDate_MySpace = DateTime.Now;
        public bool search_Vimeo = true, load_Vimeo = true;
        public DateTime fixDate_Vimeo = DateTime.Now;
        public bool search_MyVideo = true, load_MyVideo = true;
        public DateTime fixDate_MyVideo = DateTime.Now;
        public bool search_NicoVideo = true, load_NicoVideo = true;
        public DateTime fixDate_NicoVideo = DateTime.Now;
        public bool search_Sevenload = true, load_Sevenload = true;
        public DateTime fixDate_Sevenload = DateTime.Now;
        public bool search_Yahoo = true, load_Yahoo = true;
        public DateTime fixDate_Yahoo = DateTime.Now;
        public bool search_YouTube = true, load_YouTube = true;
        public DateTime fixDate_YouTube = DateTime.Now;
        /// <summary>
        /// The MT fields are the ones used for portal names containing "mediathek".
        /// </summary>
        public bool search_MT = true, load_MT = true;
        public DateTime fixDate_MT = DateTime.Now;
    }
}
