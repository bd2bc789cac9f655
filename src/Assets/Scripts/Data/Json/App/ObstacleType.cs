using System;
using System.IO;

namespace Data.Json.App
{
    /// <summary>
    /// A catalogue entry for an obstacle type, with its image and an optional dimension image
    /// </summary>
    [Serializable]
    public class ObstacleType
    {
        public int id;
        public string name;
        public int version;
        public string fileName;
        public string filePath;
        public bool hasDimensionImage;
        public string dimensionFileName;
        public string dimensionFilePath;

        public void Initialize()
        {
            if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(filePath))
                fileName = Path.GetFileName(filePath);

            hasDimensionImage = !string.IsNullOrEmpty(dimensionFilePath);
            if (hasDimensionImage && string.IsNullOrEmpty(dimensionFileName))
                dimensionFileName = Path.GetFileName(dimensionFilePath);
        }
    }
}
