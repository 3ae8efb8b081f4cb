// Stand-in for the native movie player StreamingVideo: every named movie "plays" for a fixed 3 seconds (real time), then reports Finished.
using System;
using UnityEngine;

public class StreamingVideo : MonoBehaviour
{
	public enum MovieStopReason
	{
		Finished,
		Cancelled,
		Error,
		BuildOnly
	}

	// Fixed length of every movie (there is no movie file to measure).
	const float MOVIE_LENGTH = 3f;

	static StreamingVideo _instance;

	// Made on first use, on its own object that survives level loads.
	public static StreamingVideo Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("StreamingVideo");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<StreamingVideo>();
			}
			return _instance;
		}
	}

	enum State { Idle, Loading, Ready, Playing }

	State _state = State.Idle;
	string _movieName;
	Action<StreamingVideo> _onReady;
	Action<MovieStopReason> _onStopped;
	float _endTime;

	// The movie is "loaded" on the next frame: onReady then, or onStopped(Error) for a movie without a name.
	public void SetMovieName(string name, bool streamed, Action<StreamingVideo> onReady, Action<MovieStopReason> onStopped)
	{
		_movieName = name;
		_onReady = onReady;
		_onStopped = onStopped;
		_state = State.Loading;
		Debug.Log("StreamingVideo: loading movie [" + name + "]");
	}

	// frame: the GUIEd_Object the movie plays in.
	public void PlayMovie(float volume, Component frame, FullScreenMovieControlMode controlMode)
	{
		_state = State.Playing;
		_endTime = Time.realtimeSinceStartup + MOVIE_LENGTH;
		Debug.Log("StreamingVideo: playing movie [" + _movieName + "] for " + MOVIE_LENGTH + " s in [" + (frame != null ? frame.name : "none") + "] (" + controlMode + ", volume " + volume + ")");
	}

	// Nothing is drawn.
	public void SetVisiblity(bool visible)
	{
	}

	// Stops without calling back.
	public void RemoveMovie()
	{
		if (_state != State.Idle)
		{
			Debug.Log("StreamingVideo: removed movie [" + _movieName + "]");
		}
		_state = State.Idle;
		_onReady = null;
		_onStopped = null;
	}

	void Update()
	{
		switch (_state)
		{
			case State.Loading:
				if (string.IsNullOrEmpty(_movieName))
				{
					Stop(MovieStopReason.Error);
				}
				else
				{
					_state = State.Ready;
					if (_onReady != null) _onReady(this);
				}
				break;
			case State.Playing:
				if (Time.realtimeSinceStartup >= _endTime)
				{
					Stop(MovieStopReason.Finished);
				}
				break;
		}
	}

	void Stop(MovieStopReason reason)
	{
		Debug.Log("StreamingVideo: movie [" + _movieName + "] stopped: " + reason);
		_state = State.Idle;
		Action<MovieStopReason> onStopped = _onStopped;
		_onStopped = null;
		_onReady = null;
		if (onStopped != null) onStopped(reason);
	}
}
