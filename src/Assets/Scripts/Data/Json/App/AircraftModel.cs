using System;
using System.IO;

namespace Data.Json.App
{
    /// <summary>
    /// An aircraft model with its dimensions in feet and its top-view image
    /// </summary>
    [Serializable]
    public class AircraftModel
    {
        public int id;
        public int version;
        public string modelName;
        public float wingspan;
        public float bodyLength;
        public float tailHeight;
        public string fileName;
        public string filePath;

        public AircraftMake make { get; internal set; }

        public string GetFileName()
        {
            if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(filePath))
                return Path.GetFileName(filePath);
            return fileName;
        }
    }
}
