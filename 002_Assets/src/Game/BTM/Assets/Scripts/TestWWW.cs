/*
 * Downloads a level listing and then the first level it lists, and saves that level to disk. The
 * up arrow starts a coroutine request whose result goes to _listingDoneDelegate, which picks the
 * first .xml name and starts a second request. _onLevelDownloadedDelegate then writes the returned
 * text through _writeFile under the app data path. The down arrow derives a Documents folder path
 * from a sample application path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class TestWWW : MonoBehaviour
{
    /// <summary>
    /// Callback shape for _makeWwwRequest: a success flag, the response text or error message, and
    /// the caller's extra object passed through unchanged.
    /// </summary>
    public delegate void OnPhpRequestDone(bool _bSuccess, string _result, object _params);

    bool m_bRequestReady = false;
    string m_requestResult;

    char[] m_splitCharArray = { '|' };

	void Start () {
	
	}

	void Update ()
    {
        // Logs a pending result once and clears the flag so the log does not repeat; the flag is
        // set by _testDelegate.
        if (m_bRequestReady)
        {
            m_bRequestReady = false;

            Debug.Log("Request Result: " + m_requestResult);
        }

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            StartCoroutine(_makeWwwRequest("http://www.studio.example/phptacrequest/listFiles.php", _listingDoneDelegate));
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        { 
            string path = "/var/mobile/Applications/90F6817B-5F19-43D5-9324-9F6DB2C7A5B9/BTM.app/Data/";

            int nStringPos = path.LastIndexOf(".app");
            // LastIndexOf with a start index and a count searches backward from the ".app"
            // position, so it finds the slash before the bundle name; e.g. "/x/App.app/Data/"
            // gives 6, then 2, so the result is "/x/Documents/".
            int nSlashPos = path.LastIndexOf("/", nStringPos, nStringPos - 1);

            string result = path.Substring(0, nSlashPos);

            result += "/Documents/";
        }
	}

    void _testDelegate(bool _bSuccess, string _result)
    {
        m_bRequestReady = _bSuccess;
        m_requestResult = _result;
    }

    void _listingDoneDelegate(bool _bSuccess, string _result, object _params)
    {
        if (_bSuccess && _result != null)
        {
            // Splitting "a.xml|b.txt|c d.xml" on '|' keeps "a" and "c d" below, so "a" is fetched
            // next.
            string[] resultArray = _result.Split(m_splitCharArray);

            if (resultArray != null && resultArray.Length > 0)
            {
                List<string> filenameList = new List<string>(resultArray.Length);

                foreach (string filename in resultArray)
                {
                    // Let's take all the xml files
                    if (filename.EndsWith(".xml"))
                    {
                        filenameList.Add(Path.GetFileNameWithoutExtension(filename));
                    }
                }

                // Let's try to download the first level
                if (filenameList.Count > 0)
                {
                    string filename = filenameList[0];

                    // Spaces are encoded only for the URL, so "c d" becomes "c%20d" in the
                    // request. The unencoded name is passed as the callback parameter, so the
                    // saved file keeps its spaces.
                    filename = filename.Replace(" ", "%20");

                    string finalUrl = "http://studio.example/TAC/Levels/" + filename + ".xml";

                    Debug.Log("Trying to download the level: " + finalUrl);
                    StartCoroutine(_makeWwwRequest(finalUrl, _onLevelDownloadedDelegate, filenameList[0]));
                }
            }
        }
        else
        {
            Debug.Log("Listing failed");
        }
    }
    
    protected void _onLevelDownloadedDelegate(bool _bSuccess, string _result, object _params)
    {
        if (_bSuccess)
        {
            string filename = (string)_params + ".xml";
            Debug.Log("Writing level to disk in /levels/" + filename);
            Debug.Log(_result);
            _writeFile(_result, "/levels/", filename);
        }
        else
        {
            Debug.Log("Level download failed");
        }
    }

    protected void _writeFile(string _content, string _path, string _filename)
    {
        // The folder is created before the file so that File.Create finds its directory;
        // File.Create overwrites any existing file of the same name.
        string filePath = BtmUtil.AppdataPath;
        string finalPath = filePath + _path;

        if (!Directory.Exists(finalPath))
        {
            Directory.CreateDirectory(finalPath);
        }

        finalPath += _filename;

        Debug.Log("Write file: " + finalPath);

        try
        {
            // Create a file with the content in it
            FileStream fs = File.Create(finalPath);
            byte[] contentBytes = BtmUtil.GetBytes(_content);
            fs.Write(contentBytes, 0, contentBytes.Length);
            fs.Close();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Write file failed: " + e.Message);
        }
    }

    protected IEnumerator _makeWwwRequest(string _url, OnPhpRequestDone _callback, object _callbackParams = null)
    {
        WWW www = new WWW(_url);

        // Yields until the WWW completes. A null error means success, and the response text is
        // passed with true; otherwise the error message is passed with false.
        yield return www;

        if (www.error == null)
        {
            if (_callback != null)
                _callback.Invoke(true, www.text, _callbackParams);
        }
        else
        {
            if (_callback != null)
                _callback.Invoke(false, www.error, _callbackParams);
        }
    }
}
