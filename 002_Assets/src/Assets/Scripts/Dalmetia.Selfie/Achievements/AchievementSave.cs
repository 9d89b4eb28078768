using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Boomlagoon.Json;
using Json = Boomlagoon.Json;

/// <summary>
/// Achievement save.
/// </summary>
[Serializable]
[JsonFactory(serializeFields = false)]
public class AchievementSave : IAchievement
{
    [SerializeField]
    private string m_id = null;
    [SerializeField]
    private string m_name = null;
    [SerializeField]
    private string m_description = null;
    [SerializeField]
    private bool m_hidden = false;
    [SerializeField]
    private bool m_completed = false;
    [SerializeField]
    private double m_percentCompleted = 0.0;



    /// <summary>
    /// To the json.
    /// </summary>
    /// <returns>The json.</returns>
    public Json.JsonObject toJson()
    {
        // Only progress is written. id, name, description and hidden come from AchievementData
        // through init on every run, and lastReportedDate is never stored.
        var json = new JsonObject();

        json.Add("completed", completed);
        json.Add("percentCompleted", percentCompleted);

        return json;
    }


    /// <summary>
    /// Froms the json.
    /// </summary>
    /// <param name="_json">Json.</param>
    public void fromJson(Json.JsonObject _json)
    {
        Json.JsonValue val;

        // A missing key keeps the current value, which is false or 0.0 on a new save.
        if (_json.TryGetValue("completed", out val))
        {
            completed = val;
        }

        if (_json.TryGetValue("percentCompleted", out val))
        {
            percentCompleted = val;
        }
    }


    /// <summary>
    /// Init the specified _data.
    /// </summary>
    /// <param name="_data">Data.</param>
    public void init(AchievementData _data)
    {
        // completed and percentCompleted are left alone, so progress loaded by fromJson survives
        // this call.
        id = _data.id;
        name = _data.name;
        description = _data.description;
        hidden = _data.hidden;
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    [NonSerializedProperty]
    public string name
    {
        get
        {
            return m_name;
        }

        set
        {
            m_name = value;
        }
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    [NonSerializedProperty]
    public string description
    {
        get
        {
            return m_description;
        }

        set
        {
            m_description = value;
        }
    }

    /// <summary>
    /// Achieve this instance.
    /// </summary>
    public void achieve()
    {
        // completed is read before it is set, so onAchievementUnlocked learns whether this save
        // was already completed. That lets a repeated achieve() be told apart from the first
        // unlock. If the two lines were swapped, true would always be passed.
        var unlocked = completed;
        completed = true;

        Manager.achievement.onAchievementUnlocked(this, unlocked);
    }


    public void ReportProgress(Action<bool> _callback)
    {
        
    }

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    [NonSerializedProperty]
    public string id
    {
        get
        {
            return m_id;
        }

        set
        {
            m_id = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="AchievementSave"/> is hidden.
    /// </summary>
    /// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
    [NonSerializedProperty]
    public bool hidden
    {
        get
        {
            return m_hidden;
        }

        set
        {
            m_hidden = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="AchievementSave"/> is completed.
    /// </summary>
    /// <value><c>true</c> if completed; otherwise, <c>false</c>.</value>
    public bool completed
    { 
        get
        {
            return m_completed;
        }

        set
        {
            m_completed = value;
        }
    }

    /// <summary>
    /// Gets or sets the percent completed.
    /// </summary>
    /// <value>The percent completed.</value>
    public double percentCompleted
    { 
        get
        {
            return m_percentCompleted;
        }

        set
        {
            m_percentCompleted = value;
        }
    }

    /// <summary>
    /// Gets or sets the last reported date.
    /// </summary>
    /// <value>The last reported date.</value>
    [NonSerializedProperty]
    public DateTime lastReportedDate
    { 
        get;
        set;
    }

    /// <summary>
    /// conversion to Json.JsonValue.
    /// </summary>
    /// <param name="value"></param>
    public static implicit operator JsonValue(AchievementSave value)
    {
        return new JsonValue(value.toJson());
    }

    /// <summary>
    /// conversion from Json.JsonValue.
    /// </summary>
    /// <param name="value"></param>
    public static implicit operator AchievementSave(JsonValue value)
    {
        // The result carries only progress. id, name, description and hidden stay null or false
        // until init is called on it.
        var obj = new AchievementSave();
        obj.fromJson(value.Object);
        return obj;
    }
}
