// Stand-in for the analytics service TrackingFacade: every metric is written with Debug.Log, nothing is sent.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TrackingFacade
{
	readonly Dictionary<string, string> _metricData = new Dictionary<string, string>();
	readonly Dictionary<string, float> _timers = new Dictionary<string, float>();

	// Data attached to the next LogCustomMetric.
	public void setMetricData(string key, string value)
	{
		_metricData[key] = value;
	}

	public void LogCustomMetric(string name)
	{
		Debug.Log("TrackingFacade: custom metric [" + name + "]" + Format(_metricData));
		_metricData.Clear();
	}

	// Timed metrics run until StopTimerMetric(name) (VideoScreen logs a video with two arguments and stops it later).
	public void LogMetric(string name, string category, bool timed = true)
	{
		Debug.Log("TrackingFacade: metric [" + name + "] category [" + category + "]" + (timed ? " timer started" : ""));
		if (timed)
		{
			_timers[name] = Time.realtimeSinceStartup;
		}
	}

	public void StopTimerMetric(string name)
	{
		float start;
		if (_timers.TryGetValue(name, out start))
		{
			_timers.Remove(name);
			Debug.Log("TrackingFacade: timer [" + name + "] stopped after " + (Time.realtimeSinceStartup - start).ToString("0.00") + " s");
		}
		else
		{
			Debug.Log("TrackingFacade: timer [" + name + "] stopped (not started)");
		}
	}

	public void LogParameterMetric(string name, Dictionary<string, string> parameters)
	{
		Debug.Log("TrackingFacade: parameter metric [" + name + "]" + Format(parameters));
	}

	static string Format(Dictionary<string, string> data)
	{
		if (data == null || data.Count == 0) return "";
		StringBuilder sb = new StringBuilder(" {");
		foreach (KeyValuePair<string, string> entry in data)
		{
			sb.Append(' ').Append(entry.Key).Append('=').Append(entry.Value);
		}
		return sb.Append(" }").ToString();
	}
}
