using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

// One HTTP GET of the DLC system: the query itself or an asset file.
public class DownloadRequest
{
	const int TIMEOUT_SECONDS = 10;

	// Direct connections only (no proxy). The timeout bounds the wait for the server's answer, not a large file's download.
	static readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(TIMEOUT_SECONDS) };

	public readonly string url;
	public readonly DLCAsset asset;		// null for the query and for non-DLC files
	public byte[] bytes;
	public string error;				// null when the download worked

	Task<byte[]> _task;

	public DownloadRequest(string url, DLCAsset asset)
	{
		this.url = url;
		this.asset = asset;
		try
		{
			// The request starts at construction. A synchronous failure, such as a malformed url,
			// is recorded as the error straight away.
			_task = Get(url);
		}
		catch (Exception e)
		{
			error = e.Message;
		}
	}

	static async Task<byte[]> Get(string url)
	{
		// With ResponseHeadersRead, the call returns once the headers arrive. The body is read
		// below before the response is disposed.
		using (HttpResponseMessage response = await _client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
		{
			// A non-success status throws here and becomes the error in Finish.
			return await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync();
		}
	}

	public string text
	{
		get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); }
	}

	// Waits for the answer; DLCFacade calls it the frame after the request, so that runs repeat exactly.
	public void Finish()
	{
		if (_task == null) return;
		try
		{
			// Blocks the calling frame until the whole body has arrived.
			bytes = _task.GetAwaiter().GetResult();
		}
		catch (Exception e)
		{
			error = e.Message;
		}
		// A second Finish leaves bytes and error as they are.
		_task = null;
	}
}
