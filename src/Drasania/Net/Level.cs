/*
 * Holds a level's id, name, designer and filename as passed to the constructor. Its track-zip path
 * comes from the id alone, with invalid characters stripped, and not from filename.
 */
namespace Drasania.Net
{
    using UnityEngine;
    public class Level
    {
        public string id;
        public string name;
        public string designer;
        public string filename;

        public Level(string id, string name, string designer, string filename)
        {
            this.id = id;
            this.name = name;
            this.designer = designer;
            this.filename = filename;
        }

        public string pathInTrackZip
        {
            get
            {
                return GetPathFromID(this.id);
            }
        }

        /// <summary>
        /// Because it is static, it serves callers that have only an id, and it gives the same
        /// result as pathInTrackZip.
        /// </summary>
        public static string GetPathFromID(string levelId)
        {
            return Paths.RemoveInvalidCharacters(levelId);
        }
    }
}
