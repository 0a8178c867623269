/*
 * Keeps minimap images in two cache levels: decoded Image objects in a case-insensitive dictionary
 * capped at 100 entries with LRU order, backed by files under CacheRoot that are extracted once
 * from Manager.FileSystem. A lookup turns the media path into a lowercase, forward-slash key and
 * checks RAM under _cacheLock. On a miss it extracts the file if it is not yet on disk (under
 * _extractLock), decodes it, inserts it and evicts old entries. LoadImage hands out clones, while
 * BorrowImage hands out the shared instance, which eviction or Flush can later dispose.
 * ExtractAllMinimapFiles walks three folder trees to fill the disk cache ahead of time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using vBot.Core.ObjectManager;
using vBot.FileSystem;
using vBot.FileSystem.IO;

namespace vBot.Core.Components
{
    /// <summary>
    /// Static disk/RAM cache for minimap terrain and object tiles.
    ///
    /// Access pattern:
    ///   Hot path:   Dictionary lookup by normalized path -> in-memory Image.
    ///   Cache miss: One-time extraction from the game file system to a local file,
    ///               then decode from disk.
    ///
    /// LoadImage returns a clone that the caller owns.
    /// BorrowImage returns the shared cached image; callers may draw it, but they should not dispose it.
    /// </summary>
    public static class MinimapDiskCache
    {
        /// <summary>
        /// Looks up the JPEG encoder once for SaveJpeg; JpegCodec stays null if no encoder with the
        /// JPEG format id is registered.
        /// </summary>
        static MinimapDiskCache()
        {
            JpegCodec = ImageCodecInfo
                .GetImageEncoders()
                .FirstOrDefault(c => c.FormatID == ImageFormat.Jpeg.Guid);
        }

        /// <summary>
        /// 0 until the first EnsureExtracted call, then 1 for the rest of the process, even if
        /// creating the directory failed, so that step is never retried.
        /// </summary>
        private static int _initialized;
        /// <summary>
        /// Guards _cache and _lruOrder together; both must change under it so the dictionary and
        /// the list keep the same set of keys.
        /// </summary>
        private static readonly object _cacheLock = new object();
        
        // Lock to prevent concurrent extraction of the same PAK into the same file
        private static readonly object _extractLock = new object();

        /// <summary>
        /// In-memory cache keyed by normalized media path.
        /// </summary>
        private static readonly Dictionary<string, Image> _cache = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// JPEG quality for minimap-cached tiles.
        /// </summary>
        private const long JpegQuality = 45L;
        /// <summary>
        /// Upper bound on decoded images held in RAM; EvictIfNeeded trims back to it after each
        /// insert.
        /// </summary>
        private const int MaxCacheEntries = 100;

        /// <summary>
        /// LRU order. Most recently used entries are at the end.
        /// </summary>
        private static readonly LinkedList<string> _lruOrder = new LinkedList<string>();

        private static readonly ImageCodecInfo JpegCodec;

        /// <summary>
        /// Recomputed on each read as &lt;app base directory&gt;/Resources/MinimapCache.
        /// </summary>
        public static string CacheRoot
        {
            get
            {
                return Path.Combine(System.AppContext.BaseDirectory, "Resources", "MinimapCache");
            }
        }

        /// <summary>
        /// Ensure the disk cache directory exists.
        /// </summary>
        public static void EnsureExtracted()
        {
            // Only the caller that swaps 0 to 1 goes on; every later caller returns at once.
            if (System.Threading.Interlocked.CompareExchange(ref _initialized, 1, 0) != 0)
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(CacheRoot);
            }
            catch (Exception ex)
            {
                // Failure is only logged; later File.Exists checks and saves decide whether
                // anything is cached.
                Debug.WriteLine("EnsureExtracted failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Pre-fills the disk cache from three folder trees and calls progress(current, total) once
        /// per collected path, including skipped ones, so with 3 paths it reports (1,3), (2,3),
        /// (3,3). Returns without any callback if there is no file system or nothing was collected.
        /// </summary>
        public static void ExtractAllMinimapFiles(Action<int, int> progress = null)
        {
            EnsureExtracted();

            if (Manager.FileSystem == null)
            {
                return;
            }

            var filesToExtract = new List<string>();
            // Missing folders add nothing; AddFolderFiles returns quietly when TryGetFolder fails.
            AddFolderFiles(Manager.FileSystem, "assets\\images\\Texture\\TileSet\\tiles.pic", filesToExtract);
            AddFolderFiles(Manager.FileSystem, "assets\\Tibia.pak", filesToExtract);
            AddFolderFiles(Manager.FileSystem, "media\\sig", filesToExtract);

            if (filesToExtract.Count == 0)
            {
                return;
            }

            int total = filesToExtract.Count;
            int current = 0;

            foreach (string path in filesToExtract)
            {
                current++;
                string normalizedKey = NormalizeCacheKey(path);
                // Collected paths that do not normalize to a supported prefix are skipped but
                // still counted for progress.
                if (!IsSupportedMediaPath(normalizedKey))
                {
                    if (progress != null) progress(current, total);
                    continue;
                }

                string diskPath = GetDiskPath(normalizedKey);
                // Files already on disk are not extracted again, so an existing file is kept as
                // is.
                if (!File.Exists(diskPath))
                {
                    EnsureMediaExtracted(normalizedKey, diskPath);
                }
                
                if (progress != null) progress(current, total);
            }
        }

        /// <summary>
        /// Has an empty body; Flush is its only caller here.
        /// </summary>
        public static void Trace(string message)
        {
        }

        /// <summary>
        /// Load an image by its logical media path, blank if not found.
        ///
        /// Hot path first: normalized media path -> in-memory Image.
        /// Files are extracted only when this path misses the disk cache.
        /// </summary>
        public static Image LoadImage(string mediaPath, int fallbackWidth = 16, int fallbackHeight = 16)
        {
            EnsureExtracted();
            
            string normalizedKey = NormalizeCacheKey(mediaPath);
            // A null or whitespace path gives an empty key, and the caller gets a new blank bitmap
            // of at least 1x1, e.g. a fallback of (0, -5) gives 1x1.
            if (string.IsNullOrEmpty(normalizedKey))
            {
                return new Bitmap(Math.Max(1, fallbackWidth), Math.Max(1, fallbackHeight));
            }

            Image cached;
            // The clone is taken inside the lock so that eviction on another thread cannot dispose
            // the cached image mid-clone.
            lock (_cacheLock)
            {
                if (_cache.TryGetValue(normalizedKey, out cached))
                {
                    PromoteLru(normalizedKey);
                    return cached.Clone() as Image;
                }
            }

            // The slow path runs outside _cacheLock so disk work does not block cache hits; two
            // threads may therefore decode the same key at once.
            string diskPath = GetDiskPath(normalizedKey);

            if (!File.Exists(diskPath))
            {
                EnsureMediaExtracted(normalizedKey, diskPath);
            }

            Bitmap bitmap = DecodeFromDisk(diskPath);
            if (bitmap == null)
            {
                return new Bitmap(Math.Max(1, fallbackWidth), Math.Max(1, fallbackHeight));
            }

            lock (_cacheLock)
            {
                // If another thread inserted this key meanwhile, its image is kept and this decode
                // is disposed, so each key has one cached Image.
                if (!_cache.ContainsKey(normalizedKey))
                {
                    _cache.Add(normalizedKey, bitmap);
                    _lruOrder.AddLast(normalizedKey);
                    EvictIfNeeded();
                }
                else
                {
                    bitmap.Dispose();
                }

                // Reads back from the dictionary because bitmap may just have been disposed; the
                // new entry sits last in LRU order, so the eviction above cannot remove it.
                return _cache[normalizedKey].Clone() as Image;
            }
        }

        /// <summary>
        /// Drops all decoded bitmaps from RAM cache.
        /// On-disk extracted media is left alone so the next load can redecode quickly.
        /// </summary>
        public static void Flush()
        {
            // Disposes every cached image, so references handed out by BorrowImage become
            // unusable, while clones from LoadImage are unaffected.
            lock (_cacheLock)
            {
                foreach (Image bmp in _cache.Values)
                {
                    bmp.Dispose();
                }
                _cache.Clear();
                _lruOrder.Clear();
            }

            Trace("MinimapDiskCache memory cleared");
        }

        /// <summary>
        /// Load a shared cached image reference.
        /// The returned image comes from the in-memory cache. Callers must not dispose it.
        /// Does not clone. Shares in-memory image reference.
        /// </summary>
        public static Image BorrowImage(string mediaPath, int fallbackWidth = 16, int fallbackHeight = 16)
        {
            EnsureExtracted();
            
            string normalizedKey = NormalizeCacheKey(mediaPath);
            // Unlike LoadImage, an empty key or a failed decode yields null rather than a blank
            // bitmap.
            if (string.IsNullOrEmpty(normalizedKey))
            {
                return null;
            }

            Image cached;
            lock (_cacheLock)
            {
                if (_cache.TryGetValue(normalizedKey, out cached))
                {
                    PromoteLru(normalizedKey);
                    // Shared instance: it remains valid only until EvictIfNeeded or Flush disposes
                    // it.
                    return cached;
                }
            }

            string diskPath = GetDiskPath(normalizedKey);

            if (!File.Exists(diskPath))
            {
                EnsureMediaExtracted(normalizedKey, diskPath);
            }

            Bitmap bitmap = DecodeFromDisk(diskPath);
            if (bitmap == null)
            {
                return null;
            }

            lock (_cacheLock)
            {
                if (!_cache.ContainsKey(normalizedKey))
                {
                    _cache.Add(normalizedKey, bitmap);
                    _lruOrder.AddLast(normalizedKey);
                    EvictIfNeeded();
                }
                else
                {
                    bitmap.Dispose();
                }

                return _cache[normalizedKey];
            }
        }

        /// <summary>
        /// Writes one media file from the game file system to diskPath. It returns silently on an
        /// unsupported key, no file system, a missing file, data of 24 bytes or less, or any
        /// exception, so callers detect failure only by the disk file still being absent.
        /// </summary>
        private static void EnsureMediaExtracted(string normalizedKey, string diskPath)
        {
            if (!IsSupportedMediaPath(normalizedKey)) return;
            if (Manager.FileSystem == null) return;
            
            // One lock serializes every extraction, not only those of the same key.
            lock (_extractLock)
            {
                // Check again inside lock to prevent multiple threads from extracting
                if (File.Exists(diskPath))
                {
                    // Another thread may have written this file while this one waited for the
                    // lock.
                    return;
                }
                
                try 
                {
                    IFile file = Manager.FileSystem.GetFile(normalizedKey);
                    if (file == null) return;
                    
                    byte[] fileData;
                    using (IFileReader reader = file.OpenRead())
                    {
                        fileData = reader.ReadAllBytes();
                    }
                    
                    // Data must be longer than the 24-byte header for a payload to remain, e.g.
                    // 100 bytes leave a 76-byte payload.
                    if (fileData == null || fileData.Length <= 24) return;
                    
                    string parentDir = Path.GetDirectoryName(diskPath);
                    if (!string.IsNullOrWhiteSpace(parentDir))
                    {
                        Directory.CreateDirectory(parentDir);
                    }
                    
                    // Strip 24-byte FileSystem header before decoding
                    byte[] payload = new byte[fileData.Length - 24];
                    // Copies everything after the first 24 bytes into payload.
                    Buffer.BlockCopy(fileData, 24, payload, 0, fileData.Length - 24);
                    
                    using (var ms = new MemoryStream(payload))
                    using (var bmp = new Bitmap(ms))
                    {
                        // sig entries are saved as PNG, matching the .png name
                        // BuildOutputRelativePath gives them.
                        if (IsInterfaceImage(normalizedKey))
                        {
                            bmp.Save(diskPath, ImageFormat.Png);
                        }
                        else
                        {
                            bmp.Save(diskPath);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Walks the folder tree depth-first with an explicit stack and appends
        /// Path.Combine(folder.Path, file.Name) for each file in the base folder and its
        /// descendants. Subfolders named ZIP or ZLIB in any case are not entered. Folders are
        /// tracked by normalized path, so a folder reachable twice is listed once.
        /// </summary>
        private static void AddFolderFiles(IFileSystem fileSystem, string folderPath, List<string> output)
        {
            IFolder baseFolder;
            if (!fileSystem.TryGetFolder(folderPath, out baseFolder) || baseFolder == null)
            {
                return;
            }

            var stack = new Stack<IFolder>();
            stack.Push(baseFolder);

            var visitedFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            while (stack.Count > 0)
            {
                var folder = stack.Pop();
                string folderNormalized = NormalizeCacheKey(folder.Path);
                
                // HashSet.Add returns false when this folder was already processed.
                if (!visitedFolders.Add(folderNormalized))
                {
                    continue;
                }
                
                IFolder[] children = folder.Folders;
                for (int i = 0; i < children.Length; i++)
                {
                    IFolder child = children[i];
                    if (child == null)
                    {
                        continue;
                    }

                    // Skips the whole subtree under these folder names.
                    if (child.Name.Equals("ZIP", StringComparison.OrdinalIgnoreCase)) continue;
                    if (child.Name.Equals("ZLIB", StringComparison.OrdinalIgnoreCase)) continue;

                    string childNormalized = NormalizeCacheKey(child.Path);
                    // Early filter only; a folder pushed twice before being visited is still
                    // caught by the Add check above.
                    if (visitedFolders.Contains(childNormalized))
                    {
                        continue;
                    }

                    stack.Push(child);
                }

                foreach (IFile file in folder.Files)
                {
                    // Every file found in the walked folders is collected.
                    if (file != null)
                    {
                        // Joined with the platform separator; NormalizeCacheKey later turns it
                        // into a forward-slash key.
                        output.Add(Path.Combine(folder.Path, file.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Plain prefix tests on the normalized key, so any key that begins with one of these
        /// strings passes, e.g. media/sig/a.png.
        /// </summary>
        private static bool IsSupportedMediaPath(string normalizedKey)
        {
            return normalizedKey.StartsWith("assets/images/texture/tileset/tiles.pic", StringComparison.OrdinalIgnoreCase)
                || normalizedKey.StartsWith("assets/tibia.pak", StringComparison.OrdinalIgnoreCase)
                || normalizedKey.StartsWith("media/sig", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsInterfaceImage(string normalizedKey)
        {
            return normalizedKey.StartsWith("media/sig", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the whole file into memory and copies the decoded image into a new Bitmap, so the
        /// result depends neither on the file nor on the stream staying open, as GDI+ requires of a
        /// stream-backed Bitmap. Returns null if the file is missing or cannot be decoded.
        /// </summary>
        private static Bitmap DecodeFromDisk(string diskPath)
        {
            try
            {
                if (!File.Exists(diskPath))
                {
                    return null;
                }

                using (var ms = new MemoryStream(File.ReadAllBytes(diskPath)))
                using (var decoded = new Bitmap(ms))
                {
                    return new Bitmap(decoded);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// LinkedList.Remove(string) scans the list linearly, at most about 100 nodes.
        /// </summary>
        private static void PromoteLru(string key)
        {
            _lruOrder.Remove(key);
            _lruOrder.AddLast(key);
        }

        private static void EvictIfNeeded()
        {
            // Removes from the front, the least recently used end, until the count is back to 100;
            // the First check stops the loop if the list empties.
            while (_cache.Count > MaxCacheEntries && _lruOrder.First != null)
            {
                string oldest = _lruOrder.First.Value;
                _lruOrder.RemoveFirst();

                Image bmp;
                // Disposes the evicted image, so any borrowed reference to it becomes unusable.
                if (_cache.TryGetValue(oldest, out bmp))
                {
                    bmp.Dispose();
                    _cache.Remove(oldest);
                }
            }
        }

        /// <summary>
        /// Resolve the local extracted file path for a normalized media path.
        /// 
        /// Media paths include the original resource type extension:
        ///   assets\images\Texture\TileSet\tiles.pic
        ///   assets\Tibia.pak\198_2_0_2.png
        /// </summary>
        private static string GetDiskPath(string normalizedKey)
        {
            // An empty key maps to an empty string rather than to CacheRoot.
            if (string.IsNullOrEmpty(normalizedKey))
            {
                return string.Empty;
            }

            // E.g. assets/tibia.pak/198_2_0_2.png becomes 198_2_0_2.jpg, giving
            // CacheRoot/198_2_0_2.jpg.
            string relativeDirectoryName = BuildOutputRelativePath(normalizedKey);
            return Path.Combine(CacheRoot, relativeDirectoryName.Replace('\\', Path.DirectorySeparatorChar));
        }

        private static string NormalizeCacheKey(string mediaPath)
        {
            if (string.IsNullOrWhiteSpace(mediaPath))
            {
                return string.Empty;
            }

            // E.g. " \Assets\Tibia.pak\A.PNG " becomes "assets/tibia.pak/a.png".
            string normalized = mediaPath.Trim().Replace('\\', '/');
            normalized = normalized.Trim('/');
            return normalized.ToLowerInvariant();
        }

        private static string BuildOutputRelativePath(string normalizedKey)
        {
            // Output paths relative to the cache root:
            //   tiles.pic entries -> tiles/<name>
            //   pak entries       -> <name>
            //   sig entries       -> media/sig/<name>
            //   anything else     -> the media path itself
            if (normalizedKey.StartsWith("assets/images/texture/tileset/tiles.pic", StringComparison.OrdinalIgnoreCase))
            {
                // Only the file name is kept, e.g. .../tiles.pic/12.png becomes tiles/12.jpg, so
                // subfolders under the source folder are not mirrored on disk.
                string fileName = Path.ChangeExtension(Path.GetFileName(normalizedKey), ".jpg");
                return Path.Combine("tiles", fileName);
            }

            if (normalizedKey.StartsWith("assets/tibia.pak", StringComparison.OrdinalIgnoreCase))
            {
                // pak entries land directly in CacheRoot under their file name with a .jpg
                // extension.
                return Path.ChangeExtension(Path.GetFileName(normalizedKey), ".jpg");
            }

            if (normalizedKey.StartsWith("media/sig", StringComparison.OrdinalIgnoreCase))
            {
                string fileName = Path.ChangeExtension(Path.GetFileName(normalizedKey), ".png");
                return Path.Combine("media", "sig", fileName);
            }

            // Keys matching no prefix keep their full relative path with its extension changed to
            // .jpg.
            return Path.ChangeExtension(normalizedKey.Replace('/', '\\'), ".jpg");
        }

        /// <summary>
        /// Saves image as JPEG at JpegQuality (45) using the encoder found in the static
        /// constructor, and disposes the encoder parameters in finally.
        /// </summary>
        private static void SaveJpeg(Image image, string diskPath)
        {
            if (JpegCodec == null)
            {
                // Fallback: If no JPEG encoder is registered, save with the default JPEG format
                image.Save(diskPath, ImageFormat.Jpeg);
                return;
            }

            EncoderParameters parameters = new EncoderParameters(1);
            try
            {
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, JpegQuality);
                image.Save(diskPath, JpegCodec, parameters);
            }
            finally
            {
                if (parameters != null)
                {
                    parameters.Dispose();
                }
            }
        }
    }
}
