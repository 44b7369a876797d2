using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Drasania;
using ICSharpCode.SharpZipLib.Zip;

using UnityEngine;

public class InstallAssets : MonoBehaviour
{
    public static string skippedDownloadPath
    {
        get { return Path.Combine(Paths.DocumentsPath, "assetDownload.skip"); }
    }

    [SerializeField]
    private TweenSlicedDimension progressBar;

    [SerializeField]
    private UILabel label;

    [SerializeField]
    private UILabel descLabel;

    [SerializeField]
    private float noDescYOffset = 20;

    [SerializeField]
    private UILabel errorLabel;

    [SerializeField]
    private UIButton skipButton;

    private float time;

    private string subLabelText = "安装资源中";

    private bool dotifyString = true;

    private int numLoadingDots;

    private Transform labelPos;

    private Vector3 labelDefaultPos;

    private System.Action skipAction;

	void Awake () {
        try
        {
            Debug.Log("InstallAssets is waking up!");

            Platform.Awake();

            skipButton.gameObject.SetActive(false);
            descLabel.text = string.Empty;
            errorLabel.text = string.Empty;

	        labelPos = label.transform;
	        labelDefaultPos = label.transform.localPosition;
	
	        if (Screen.orientation == ScreenOrientation.Unknown)
	        {
	            Screen.autorotateToLandscapeLeft = true;
	            Screen.autorotateToLandscapeRight = true;
	            Screen.autorotateToPortrait = false;
	            Screen.autorotateToPortraitUpsideDown = false;
	            Screen.orientation = ScreenOrientation.AutoRotation;
	        }

	        if (Screen.orientation == ScreenOrientation.Unknown)
	        {
	            Screen.orientation = ScreenOrientation.LandscapeLeft;
	        }
	
	        if (Screen.orientation == ScreenOrientation.Unknown)
	        {
	            Screen.orientation = ScreenOrientation.LandscapeLeft;
	        }
	
	        if (Screen.orientation != ScreenOrientation.AutoRotation)
	        {
	            Screen.orientation = ScreenOrientation.AutoRotation;
	        }
        }
        catch (System.Exception e)
        {
            Bailout.exception = e;
            Debug.LogError(e);
            Application.LoadLevel(Scenes.bailoutScene);
        }
    }

    void Start()
    {
        Debug.Log("InstallingAssets is starting up!");
        TurboNet.instance.Initialize();
        StartCoroutine(RadicalRoutine.Create(this.Process()).enumerator);
    }

    public void OnClickSkip()
    {
        if(skipAction != null)
            skipAction();
    }
    
    IEnumerator Process()
    {
        subLabelText = string.Empty; 
        yield return new WaitForEndOfFrame();

        progressBar.fill = 0f;

        #if UNITY_EDITOR
        LoadNextScene();
        yield break;
        #endif

        string zipfile = Paths.AppDataPath;
        string crcDictPath = Path.Combine(Paths.AppTemporaryDataPath, "files.crc");

        MutableDictionary crcDict = File.Exists(crcDictPath) ? new MutableDictionary(crcDictPath) : new MutableDictionary();

        // check version
        var versionPath = Path.Combine(Paths.AppTemporaryDataPath, "version.bin");
        bool doFileCheck = true;
        if (File.Exists(versionPath)) {
            try
            {
                var version = File.ReadAllText(versionPath);

                if (version == Game.version) {
                    doFileCheck = false;
                }
                else
                {
                    // Need to do a file check, tell the user we're installing or checking assets
                    subLabelText = "Checking Files";
                }
            } catch (System.Exception e){
                Debug.LogException(e);
            }
            yield return new WaitForSeconds(0.1f);
        } else {

            // Need to do a file check, tell the user we're installing or checking assets
            subLabelText = "Installing Assets";
        }


        if(doFileCheck) {

            Debug.Log("Processing...");

            float timeZipStart = Time.realtimeSinceStartup;
            int filesExported = 0;
            int filesSkipped = 0;
            int i = 0;
            using(var zip = new ZipFile(zipfile)) {

                Debug.Log("Opening ZipFile took: " + (Time.realtimeSinceStartup - timeZipStart));

                float zipCount = zip.Count;

                foreach (ZipEntry entry in zip)
                {
                    i++;

                    if(!entry.IsFile || entry.Name.Contains("assets") == false || entry.Name.Contains("assets/bin")) {
                        filesSkipped++;
                        continue;
                    }

                    float progress = (i - filesSkipped) / (zipCount-filesSkipped) ;
                    progressBar.fill = progress;

                    int perc =(int)( progressBar.fill * 100f * 100f );
                    if(perc % 100 == 0) {
                        yield return new WaitForEndOfFrame();
                    }

                    float timeZipEntryStart = Time.realtimeSinceStartup;

                    string file = entry.Name;
                    string outputFolder = Paths.AppContentDataPath + "/../";
                    string zipurl = "file://" + Paths.AppDataPath;
                    string outputFile = Path.GetFullPath(outputFolder + file);
    
                    Directory.CreateDirectory(Path.GetDirectoryName(outputFile));

                    if (File.Exists(outputFile))
                    {
                        int packageFileCRC32 = (int)entry.Crc;

                        int outputFileCRC32 = 0;
                        if(crcDict.HasKey(file)) {
                            outputFileCRC32 = (int)crcDict[file];
                        } else {
                            using(var fs = new FileStream(outputFile, FileMode.Open)) {
                                outputFileCRC32 = crcDict[file] = Drasania.CRC32.Compute(fs);
                            }
                        }
    
                        if (packageFileCRC32 == outputFileCRC32)
                        {
                            // We can skip the exporting of this file
                            continue;
                        }
                        else
                        {
                            // Need to do a file check, tell the user we're installing or checking assets
                            subLabelText = "Installing Assets";
    
                            // Delete invalid files.
                            File.Delete(outputFile);
                        }
                    }
    
                    string wwwUrl = "jar:" + zipurl + "!/" + file;
    
                    Debug.Log("Jar URL: " + wwwUrl);
    
                    var www = new WWW(wwwUrl);
                    yield return www;

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        Debug.LogError("Error installing asset: " + www.error);
                        dotifyString = false;
                        label.text = "Failed to install assets";
                        errorLabel.text = "" + www.error;
                        progressBar.fill = 0;
                        yield break;
                    }

                    try
                    {
                        using (FileStream fileStream = File.Create(outputFile))
                        {
                            fileStream.Write(www.bytes, 0, www.bytes.Length);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                        dotifyString = false;
                        label.text = "Failed to install assets";
                        errorLabel.text = "" + e.Message;
                        progressBar.fill = 0;
                        yield break;
                    }
    
                    filesExported++;

                    timeZipEntryStart = Time.realtimeSinceStartup;
                }
            }


            Debug.Log("Processing ZipFile took: " + (Time.realtimeSinceStartup - timeZipStart));

            try {
                crcDict.SaveToFile(crcDictPath);
                File.WriteAllText(versionPath, Game.version);
            } catch (System.Exception e){
                Debug.LogException(e);
            }

            Debug.Log(string.Format("Done! {0} files exported", filesExported));

            progressBar.fill = 0.5f;
        }
        yield return new WaitForEndOfFrame();

        progressBar.fill = 0;

        bool isInstallingFinished = false;
        var installBundlesRoutine = RadicalRoutine.Create(this.InstallAssetBundles(progressBar.fill, 1 - progressBar.fill));
        installBundlesRoutine.Finished += () => {
            isInstallingFinished = true;
        };
        StartCoroutine(installBundlesRoutine.enumerator);

        yield return new WaitUntil(() => isInstallingFinished, float.MaxValue);

        progressBar.fill = 1;
        yield return new WaitForEndOfFrame();

        LoadNextScene();

    }
    private IEnumerator InstallAssetBundles(float progressOffset, float progressScale)
    {
        
        bool inEditor = false;
        
        if (inEditor && !DebugSettings.instance.debugAssetBundleLoading || Platform.device.wantedQuality != Platform.Unity_HighQuality)
        {
            progressBar.fill = progressOffset + 1 * progressScale;

            yield break;
        }

        var skippedDownload = File.Exists(skippedDownloadPath);

        int attempt = 0;
        while(true) {

            HighResBundleDownload.Response currResponse = HighResBundleDownload.Response.Downloading;
            bool cancelled = false;

            try
            {
                // If we can load without a file check, we're done.
                if (GameResources.LoadHighResBundle())
                {
                    break;
                }

                // Don't try downloading again if it was skipped once.
                if (skippedDownload)
                {
                    break;
                }

                if(attempt == 1) {
                    break;
                }

                var download = GameResources.DownloadHighResBundle();
                download.action = (r, p, s) =>
                {
                    currResponse = r;
                    progressBar.fill = progressOffset + p * progressScale;
                    descLabel.text = s;
                    switch (r)
                    {
                        case HighResBundleDownload.Response.Downloading:
                            this.subLabelText = "下载高清包";
                            break;
                        case HighResBundleDownload.Response.Unpacking:
                            this.subLabelText = "解压高清包中 ";
                            break;
                        case HighResBundleDownload.Response.Done:
                            this.subLabelText = "完成";
                            break;
                        case HighResBundleDownload.Response.Failed:
                            this.subLabelText = "下载失败";
                            break;
                    }
                };

                var downloadRoutine = RadicalRoutine.Create(download.Enumerator());
                StartCoroutine(downloadRoutine.enumerator);

                skipButton.gameObject.SetActive(true);
                skipAction = () =>
                {
                    downloadRoutine.Cancel();
                    cancelled = true;
                    skipAction = null;
                    subLabelText = "取消下载中";
                    File.WriteAllText(skippedDownloadPath, "This file is very important to keep all the pixies from leaving the basement, please disregard this message and proceed to the nearest waterhole");
                };
            }
            catch (System.Exception e)
            {
                Bailout.exception = e;
                Debug.LogError(e);
                Application.LoadLevel(Scenes.bailoutScene);
            }

            while ( currResponse != HighResBundleDownload.Response.Done
                 && currResponse != HighResBundleDownload.Response.Failed
                 && !cancelled) {
                yield return new Wait(0.1f);
            }

            skipButton.gameObject.SetActive(false);
            skipAction = null;

            if(cancelled) {
                break;
            }

            attempt++;
        }

        Platform.Reset();
    }

    private void LoadNextScene()
    {
        try
        {
            SceneLoader.Load(Scenes.menuScene, () =>
            {
                bool hasPlayed = false;

                if (!hasPlayed)
                {
                    MonoSingleton<MenuSystem>.instance.Push("MainMenu");
                }
            }, null, null);
        }
        catch (System.Exception e)
        {
            Bailout.exception = e;
            Debug.LogError(e);
            Application.LoadLevel(Scenes.bailoutScene);
        }
    }

	void Update () {
	    time += Time.deltaTime;

	    this.descLabel.text = this.subLabelText;

	    if(string.IsNullOrEmpty(this.descLabel.text)) {
	        labelPos.localPosition = new Vector3(labelDefaultPos.x, labelDefaultPos.y+noDescYOffset, labelDefaultPos.z);
	    } else {
	        labelPos.localPosition = labelDefaultPos;
	    }

        while (this.dotifyString && time >= 0.25f)
        {
            time = 0f;
            if (++numLoadingDots > 3)
            {
                numLoadingDots = 0;
            }

            string str = "加 载 中";
            for (int i = 0; i < numLoadingDots; ++i)
            {
                str += ".";
            }

            this.label.text = str;
        }
    }

    private void InitTestFlight()
    {
        try
        {
            TestFlight.Init();
            TestFlight.TakeOff();
        }
        catch
        {
            Debug.LogError("Testflight plugin not availible");
        }
    }
}
public class JSON
{
    public static Dictionary<string, object> DeserializeString(string jsonString)
    {
        var dictionary = MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;

        return dictionary;
    }

    public static Dictionary<string, object> LoadFromFile(string path)
    {
        string jsonString = File.ReadAllText(path);

        return DeserializeString(jsonString);
    }

    public static Dictionary<string, object> LoadFromStream(Stream stream)
    {
        StreamReader reader = new StreamReader(stream);

        string jsonString = reader.ReadToEnd();

        return DeserializeString(jsonString);
    }

    public static string Serialize(object obj)
    {
        string jsonString = MiniJSON.Json.Serialize(obj);

        return jsonString;
    }

    public static void SaveToStream(Stream stream, Dictionary<string, object> dictionary)
    {
        string jsonString = Serialize(dictionary);

        UTF8Encoding encoding = new UTF8Encoding();
        byte[] buffer = encoding.GetBytes(jsonString);

        stream.Write(buffer, 0, buffer.Length);
    }

    public static void SaveToFile(string path, Dictionary<string, object> dictionary)
    {
        using (AtomicFileWriter writer = AtomicFileWriter.Open(path))
        {
            SaveToStream(writer, dictionary);
        }
    }
}
