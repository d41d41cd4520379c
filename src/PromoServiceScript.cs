/*
 * Fetches a promotional XML listing and turns it into a list of other games with their images,
 * kept on a single object that survives scene loads. Load reads the entries for the build's portal
 * and language and skips the current game. Each entry gets a texture from a disk cache keyed by an
 * MD5 of its name, link and image URL; otherwise a JPEG is downloaded, with the PNG as a fallback.
 * New textures are written back to the cache, and a changed date in the XML clears it. Games that
 * ended up with a texture go into GameDefinitions, after which IsReady is set and OnLoadFunc runs.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using UnityEngine;

public class PromoServiceScript : MonoBehaviour
{
    public delegate void OnLoadCallback();

    public struct GameDefinition
    {
        public string JpegUrl;
        public string PngUrl;
        public string Link;
        public string Name;
        public Texture2D LoadedTexture;

        /// <summary>
        /// The cache key changes if the name, link or PNG URL changes, so an edited entry gets a
        /// fresh image.
        /// </summary>
        public string GetMd5Hash()
        {
            using (var md5Hash = MD5.Create())
            {
                return PromoServiceScript.GetMd5Hash(md5Hash, Name + Link + PngUrl);
            }
        }
    }

    public static PromoServiceScript Instance = null;

    public GameDefinition[] GameDefinitions;

    public bool IsReady;

    public OnLoadCallback OnLoadFunc;

    void Awake()
    {
        // The first instance is kept for the whole session; any later copy destroys its own
        // object.
        if (Instance != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    static string GetMd5Hash(MD5 md5Hash, string input)
    {
        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
        StringBuilder sBuilder = new StringBuilder();

        for (int i = 0; i < data.Length; i++)
        {
            // Each byte becomes two lowercase hex digits, so 10 becomes 0a, giving a 32-character
            // key for MD5.
            sBuilder.Append(data[i].ToString("x2"));
        }

        return sBuilder.ToString();
    }

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// The callback is stored before the coroutine starts. It is called only if at least one game
    /// ends up with an image.
    /// </summary>
    public void start(GameScript gameScript, string promoUrl, OnLoadCallback onLoadFunc)
    {
        OnLoadFunc = onLoadFunc;
        StartCoroutine(Load(gameScript, promoUrl));
    }

    IEnumerator Load(GameScript gameScript, string url)
    {
        // Waits until Unity's cache system reports ready before starting any download.
        while (!Caching.ready) { yield return null; }

        WWW xml = new WWW(url);
        yield return xml;

        // If the download fails, or there is no promo root node or usable game entry, the
        // coroutine ends and IsReady stays false.
        if (string.IsNullOrEmpty(xml.error))
        {
            var promoLang = gameScript.BuildSettings.DefaultLanguage.ToLower().Trim();
            var portal = gameScript.BuildSettings.Portal;
            var gameName = gameScript.BuildSettings.GameName;

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched during
            // parsing.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml.text);
            XmlNode promoNode = xmlDoc.SelectSingleNode("/promo");
            if (promoNode != null)
            {
                Debug.Log("PROMO: Node isn't null");

                // обновление кеша дат всех игр
                if (promoNode.Attributes["date"] != null)
                {
                    string curPromoDate = promoNode.Attributes["date"].InnerText;

                    // A new date wipes the cached images so every picture is downloaded again; the
                    // date is stored first.
                    if (curPromoDate != PlayerPrefs.GetString("promo_date"))
                    {
                        PlayerPrefs.SetString("promo_date", curPromoDate);
                        ResetCache();
                    }
                }

                // загрузка списка игр для отображения на промо-странице
                XmlNodeList gameNodes = xmlDoc.SelectNodes(string.Format("/promo/publishers/{0}/{1}/game", portal, promoLang));
                List<GameDefinition> definitions = new List<GameDefinition>();

                if (gameNodes != null)
                {
                    Debug.Log("PROMO: Load games");

                    foreach (XmlNode node in gameNodes)
                    {
                        if (node.Attributes != null && node.Attributes["name"] != null && node.Attributes["image"] != null && node.Attributes["link"] != null)
                        {
                            var gameDefName = node.Attributes["name"].InnerText;
                            var gameDefImage = node.Attributes["image"].InnerText;
                            var gameDefLink = node.Attributes["link"].InnerText;

                            // An entry needs all three attributes to be non-empty. The game whose
                            // name matches this build's, ignoring case and outer spaces, is left
                            // out.
                            if (!string.IsNullOrEmpty(gameDefName) && !string.IsNullOrEmpty(gameDefImage) && !string.IsNullOrEmpty(gameDefLink) &&
                                gameDefName.ToLower().Trim() != gameName.ToLower().Trim())
                            {                                
                                // The JPEG address swaps .png for .jpg, so .../tile.png becomes
                                // .../tile.jpg. Without .png, both addresses are the same.
                                var jpegUrl = gameDefImage.Replace(".png", ".jpg");                                
                                var gameDef = new GameDefinition()
                                {
                                    Name = gameDefName,
                                    JpegUrl = jpegUrl,
                                    PngUrl = gameDefImage,
                                    Link = gameDefLink,
                                    LoadedTexture = null
                                };

                                definitions.Add(gameDef);                                
                            }
                        }
                    }
                }

                if (definitions.Count > 0)
                {
                    // проверка кэша картинок
                    for (int d = 0; d < definitions.Count; d++)
                    {
                        string gameMd5 = definitions[d].GetMd5Hash();
                        if (CheckTextureCache(gameMd5))
                        {
                            // GameDefinition is a struct, so the list returns a copy that must be
                            // edited and stored back.
                            GameDefinition def = definitions[d];
                            def.LoadedTexture = LoadTexturePng(GetCachePath(gameMd5));
                            definitions[d] = def;
                        }
                    }


                    // загрузка .jpg для недостающих картинок
                    var asyncLoadersJpeg = new List<WWW>();
                    // One slot per definition, with null where a texture already exists, keeps the
                    // indexes aligned with definitions. All requests start before any wait, so the
                    // downloads run side by side while the next loop waits for each in turn.
                    foreach (var gameDef in definitions)
                    {
                        asyncLoadersJpeg.Add(gameDef.LoadedTexture == null ? new WWW(gameDef.JpegUrl) : null);
                    }

                    foreach (var asyncLoader in asyncLoadersJpeg)
                    {
                        if (asyncLoader != null)
                        {
                            yield return asyncLoader;
                        }
                    }

                    for (int e = 0; e < definitions.Count; e++)
                    {
                        if (asyncLoadersJpeg[e] != null && string.IsNullOrEmpty(asyncLoadersJpeg[e].error))
                        {
                            GameDefinition def = definitions[e];
                            def.LoadedTexture = asyncLoadersJpeg[e].texture;
                            definitions[e] = def;
                        }
                    }


                    // загрузка .png для недостающих картинок
                    var asyncLoadersPng = new List<WWW>();
                    // Only entries still without a texture after the JPEG pass get a PNG request.
                    foreach (var gameDef in definitions)
                    {
                        asyncLoadersPng.Add(gameDef.LoadedTexture == null ? new WWW(gameDef.PngUrl) : null);
                    }

                    foreach (var asyncLoader in asyncLoadersPng)
                    {
                        if (asyncLoader != null)
                        {
                            yield return asyncLoader;
                        }
                    }

                    for (int f = 0; f < definitions.Count; f++)
                    {
                        if (asyncLoadersPng[f] != null && string.IsNullOrEmpty(asyncLoadersPng[f].error))
                        {
                            GameDefinition def = definitions[f];
                            def.LoadedTexture = asyncLoadersPng[f].texture;
                            definitions[f] = def;
                        }
                    }


                    // обновить кэш картинок
                    for (int g = 0; g < definitions.Count; g++)
                    {
                        // Downloaded images are stored re-encoded as PNG under their key, whatever
                        // format was downloaded. Entries read from the cache are skipped because
                        // their file already exists.
                        if (definitions[g].LoadedTexture != null)
                        {
                            if (!CheckTextureCache(definitions[g].GetMd5Hash()))
                            {
                                UpdateTextureCache(definitions[g].GetMd5Hash(), definitions[g].LoadedTexture);
                            }
                        }
                    }

                    // список игр, у которых удалось загрузить картинку
                    GameDefinitions = definitions.Where(x => x.LoadedTexture != null).ToArray();


                    // If no image loaded, GameDefinitions is left as an empty array and neither
                    // IsReady nor the callback is touched.
                    if (GameDefinitions.Length > 0)
                    {
                        IsReady = true;
                        if (OnLoadFunc != null)
                        {
                            OnLoadFunc();
                        }
                    }
                }
            }
        }
    }

    public static byte[] LoadBytes(string path)
    {
        // Reads the file in one call sized to its length.
        FileInfo fileInfo = new FileInfo(path);
        FileStream fileStream = File.OpenRead(path);
        BinaryReader binaryReader = new BinaryReader(fileStream);
        byte[] result = binaryReader.ReadBytes((int)fileInfo.Length);
        binaryReader.Close();
        return result;
    }

    public static Texture2D LoadTexturePng(string path, TextureFormat format = TextureFormat.ARGB32, bool isRepeat = true, bool isMipMap = true, bool compressed = false, int maxsize = -1)
    {
        byte[] rawImageFileData = LoadBytes(path);
        // The 1x1 texture is only a placeholder; LoadImage resizes it to the decoded image, which
        // may be PNG or JPEG.
        Texture2D texture2D = new Texture2D(1, 1, format, isMipMap);
        texture2D.wrapMode = ((!isRepeat) ? TextureWrapMode.Clamp : TextureWrapMode.Repeat);
        texture2D.LoadImage(rawImageFileData);
        return texture2D;
    }

    private string GetAssetCachePath()
    {
        // All cached images live in this one folder under the persistent data path, so ResetCache
        // can remove them together.
        return Application.persistentDataPath + "/.promocache";
    }

    private void ResetCache()
    {
        if (Directory.Exists(GetAssetCachePath()))
        {
            Directory.Delete(GetAssetCachePath(), true);
        }
    }

    private bool CheckTextureCache(string key)
    {
        return File.Exists(GetCachePath(key));
    }

    private void UpdateTextureCache(string key, Texture2D texture)
    {
        // The folder may be missing on first use or after ResetCache, so it is created before
        // writing.
        if (!Directory.Exists(GetAssetCachePath()))
        {
            Directory.CreateDirectory(GetAssetCachePath());
        }

        var content = texture.EncodeToPNG();
        File.WriteAllBytes(GetCachePath(key), content);
    }


    private string GetCachePath(string key)
    {
        // The key is used as the file name, with no extension.
        return Path.Combine(GetAssetCachePath(), key);
    }
}
