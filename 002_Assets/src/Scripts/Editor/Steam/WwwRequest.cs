/*
 * Runs HTTP GET requests as coroutines on a scene object and reports each result through a
 * callback. Start makes the running instance the static Instance, so callers must wait until Start
 * has run before using it. PushResquest starts a coroutine that waits on a WWW download, then
 * gives the callback either true with the response text or false with the error text, along with
 * the caller's params object. Static helpers build a fixed listing URL and per-level XML URLs.
 */
using System.Collections;
using UnityEngine;

//////////////////////////////////////////////////////////////////////////////////
// Class definition
//////////////////////////////////////////////////////////////////////////////////
public class WwwRequest : MonoBehaviour
{
	public delegate void OnWwwRequestDone(bool _bSuccess, string _result, object _params);

	protected const string	m_ListFileRequest = "http://www.studio.example/phptacrequest/listFiles.php";
    protected const string m_DownloadLevelRequest = "http://studio.example/TAC/Levels/";

    /// <summary>
    /// Separator characters shared with callers that split response text: '|' for attributes and
    /// ';' for items.
    /// </summary>
    public static readonly char[] SplitCharLevelsAttribs = { '|' };
    public static readonly char[] SplitCharLevelsItems = { ';' };

	// Instance
	private static WwwRequest		m_Instance = null;
	public static WwwRequest Instance
	{
		get { return m_Instance; }
	}

    public static string ListFileRequest()
    {
        return m_ListFileRequest;
    }

    public static string DownloadLevelRequest(string _levelName)
    {
        // Only spaces are escaped to %20, and other reserved characters pass through as they are;
        // for example "Level 1" yields the base path plus "Level%201.xml".
        string formated = _levelName.Replace(" ", "%20");
        return m_DownloadLevelRequest + formated + ".xml";
    }

	//-----------------------------------------------------------------------------
	// Name: void Start()
	// Desc: Initialization
	//-----------------------------------------------------------------------------
	private void Start()
	{
		// Instance stays null until this runs, so code in other objects' Awake sees null.
		m_Instance = this;		
	}

	//-----------------------------------------------------------------------------
	// Name: PushResquest()
	// Desc: push a www resquest
	//-----------------------------------------------------------------------------
	public void PushResquest(string _url, OnWwwRequestDone _callback, object _params)
	{
		// The coroutine runs on this MonoBehaviour, so deactivating or destroying its GameObject
		// stops pending requests, and their callbacks never fire.
		StartCoroutine(_makeWwwRequest(_url, _callback, _params));
	}

	#region Protected members

	//-----------------------------------------------------------------------------
	// Name: _makeWwwRequest()
	// Desc: www request coroutine
	//-----------------------------------------------------------------------------
	protected IEnumerator _makeWwwRequest(string _url, OnWwwRequestDone _callback, object _callbackParams)
	{
		// create the www request
		WWW www = new WWW(_url);
	
		// wait for the request to complete
		yield return www;
		
		// request is ok
		if(www.error == null)
		{
			if (_callback != null)
				_callback.Invoke(true, www.text, _callbackParams);
		}
		
		// else error in request
		else if (_callback != null)
		{
			// On failure the string argument holds the error message, not a response body.
			_callback.Invoke(false, www.error, _callbackParams);
		}
	}

	#endregion
}
