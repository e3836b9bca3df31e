namespace GALMEZA.Utilities
{
    public static class FilePathUtilities
    {
        /// <summary>
        /// Checks that the path names an existing file with the given extension (".json").
        /// </summary>
        /// <exception cref="ArgumentException">The path is empty or has another extension.</exception>
        /// <exception cref="FileNotFoundException">No file is at the path.</exception>
        public static void ValidateFilepath(string path, string extension)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("File path cannot be empty.", nameof(path));

            if (!string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException($"File \"{path}\" does not have the extension \"{extension}\".", nameof(path));

            if (!File.Exists(path))
                throw new FileNotFoundException($"File \"{path}\" does not exist.", path);
        }
    }
}
