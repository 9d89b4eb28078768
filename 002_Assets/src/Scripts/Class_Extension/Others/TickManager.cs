using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Drives timed channels. Each tick notifies that channel's observers and advances a counter that
/// wraps from 3 back to 0.
/// </summary>
public class BtmTickManager
{
	const float maxDt = 1.28f;	//a custom signal tick is skipped above this dt, as a fix for too long dt might disturb the simulation
	BtmLevel m_level;
	BtmTickManagerSettings m_settings;
	int m_channelCount;
    int[] m_tickCount;
	float[] m_timers;
	float[] m_values;
	float[] m_valuesOld;
	List<OrientedBlockWithSwitchElectricBase>[] m_observers;
	
	public BtmTickManager ( BtmLevel _level )
	{
        m_level = _level;
        m_settings = m_level.Main.GameplayTable.m_tickManagerSetting;
        m_channelCount = m_settings.channelInfos.Length;
        m_timers = new float[m_channelCount];
        m_values = new float[m_channelCount];
        m_valuesOld = new float[m_channelCount];
        m_tickCount = new int[m_channelCount];
        m_observers = new List<OrientedBlockWithSwitchElectricBase>[m_channelCount];

        //m_values initial value
        const float deltaT = -0.01f;	//arbitrary small value to avoid computing exactly on curve knots
        for (int i = 0; i < m_channelCount; ++i)
        {
            m_observers[i] = new List<OrientedBlockWithSwitchElectricBase>(10);
			if (m_settings.channelInfos[i].useCustomSignal)
			{
                m_timers[i] = m_settings.channelInfos[i].customSignalOffset;
                m_values[i] = m_settings.channelInfos[i].customSignal.Evaluate(m_timers[i] + deltaT);
			}
			else
			{
                m_timers[i] = m_settings.channelInfos[i].tickTimeOffset;
			}
        }
	}

	/// <summary>
	/// tick count returned [0..3]
	/// </summary>
	public int TickId(int _channelId)
	{
		return m_tickCount[_channelId];
	}

    public void RegisterObserver(OrientedBlockWithSwitchElectricBase _observer )
	{
		// TickChannel is 1-based, so channel 1 maps to index 0. Zero or out-of-range channels are
		// silently ignored.
		if (_observer.TickChannel > 0 && _observer.TickChannel <= m_channelCount )
		{
			m_observers[_observer.TickChannel-1].Add (_observer);
		}
	}

    public void UnregisterObserver(OrientedBlockWithSwitchElectricBase _observer )
	{
		if (_observer.TickChannel > 0  && _observer.TickChannel <= m_channelCount)
		{
			m_observers[_observer.TickChannel-1].Remove (_observer);
		}
	}
	
	void NotifyObservers ( int _channelId )
	{
        List<OrientedBlockWithSwitchElectricBase> _observers = m_observers[_channelId];
		if ( _observers.Count > 0 )
		{
            // Observers must not register or unregister during Notify, since modifying the list
            // would break this foreach.
            foreach (var _observer in _observers)
            {
                _observer.Notify(this);
            }
		}
	}
	
	public void Update ()
	{
		float dt = Time.deltaTime;
		for (int i = 0; i < m_timers.Length; ++i)
		{
			if (m_settings.channelInfos[i].useCustomSignal)
			{
				// A skipped frame does not advance the timer, so the curve resumes where it
				// stopped.
				if (dt > maxDt)
				{
					UnityEngine.Debug.LogWarning("Skipping tick for custom signal");
				}
				else
				{
					//the goal here is to advance the signal timer, get the new signal value and detect a rising edge
					m_timers[i] += dt / m_settings.channelInfos[i].customSignalTimeFactor;
					m_valuesOld[i] = m_values[i];	//to be used in detecting rising edge (or falling)
                    m_values[i] = m_settings.channelInfos[i].customSignal.Evaluate(m_timers[i]);

                    // Any change in value counts as a tick, whether rising or falling.
                    if (m_valuesOld[i] != m_values[i])
                    {
                        NotifyObservers(i);
                        m_tickCount[i] = (m_tickCount[i] + 1) % 4;
                    }
				}
			}
			else
			{
				// At most one tick per frame even if dt spans several periods; the overshoot
				// carries over. For example, tickTime 0.5, timer 0.1 and dt 0.3 give -0.2, then
				// 0.3.
				m_timers[i] -= dt;
				if (m_timers[i] < 0.0f)
				{
                    m_timers[i] += m_settings.channelInfos[i].tickTime;
                    NotifyObservers(i);
                    m_tickCount[i] = (m_tickCount[i] + 1) % 4;
				}
			}
		}
	}
}
