// Stand-in for the DLC server that FENREDOR_DLCFacade queries: an HTTP listener on 127.0.0.1 serving the files of Resources/DLCServer (the query response exampleResponse.json and the assets it lists).
using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

public static class DLCServer
{
	const int DEFAULT_PORT = 18765;

	static HttpListener _listener;

	// The environment variable DLC_SERVER_PORT, else 18765.
	public static int Port
	{
		get
		{
			int port;
			return int.TryParse(Environment.GetEnvironmentVariable("DLC_SERVER_PORT"), out port) ? port : DEFAULT_PORT;
		}
	}

	// What the Init scene gives FENREDOR_DLCFacade.queryURL.
	public static string QueryUrl { get { return "http://127.0.0.1:" + Port + "/exampleResponse.json"; } }

	static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources", "DLCServer"); } }

	// Starts listening unless already running; answers on a background thread.
	public static void Start()
	{
		if (_listener != null) return;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
		try
		{
			listener.Start();
		}
		catch (Exception e)
		{
			Debug.LogWarning("DLCServer: can't listen on port " + Port + ": " + e.Message);
			return;
		}
		_listener = listener;
		Debug.Log("DLCServer: serving " + Root + " at http://127.0.0.1:" + Port + "/");
		Thread thread = new Thread(() => Serve(listener));
		thread.IsBackground = true;
		thread.Start();
	}

	static void Serve(HttpListener listener)
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;	// closed
			}
			string name = Path.GetFileName(context.Request.Url.AbsolutePath);
			string file = Path.Combine(Root, name);
			HttpListenerResponse response = context.Response;
			if (name.Length > 0 && File.Exists(file))
			{
				byte[] bytes = File.ReadAllBytes(file);
				response.StatusCode = 200;
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			else
			{
				response.StatusCode = 404;
			}
			response.Close();
		}
	}
}
