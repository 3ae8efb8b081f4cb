/*
 * Fades a set of GUI elements, and those of any child faders in fadingLayers, when its screen or
 * layer is activated. It does this by tinting them between black and white or by setting their
 * alpha. Update moves through fade-in, hold and fade-out using fadeTime, showTime and skipTime,
 * then signals onComplete. An inactive fader only sets full visibility on activation.
 */
using UnityEngine;
using LitJson;

public class ScreenFader : MonoBehaviour {
	public enum FadeType {
		Color,
		Alpha
	}

	public GUIEd_Object[] fadingElements;
	public ScreenFader[] fadingLayers;

	public bool active = false;
	public bool invert = false;

	public FadeType fadeType = FadeType.Color;

	public SignalSender onComplete;

	private enum State {
		FadeIn = 0,
		Wait   = 1,
		FadeOut = 2,
		None = 3
	}
	private State state = State.None;

	private float time = 0;
	public float showTime=4, skipTime=2, fadeTime = 0.5f;


	void Awake () {
		GetComponent<GUIEd_Screen>().onScreenActivated = OnScreenActivated;
		GetComponent<GUIEd_Screen>().onLayerActivated = OnScreenActivated;
	}
	void OnScreenActivated(JsonData locationData, string link, JsonData linkData){
		Debug.Log(name + " activated!");
		if(active){
			// With invert, fade-in runs from 1 down to 0 and fade-out from 0 up to 1.
			SetFade(invert ? 1 : 0);
			state = State.FadeIn;
			time = 0;
		} else {
			SetFade(1);
		}
	}

	void SetFade(float amount){
		switch(fadeType){
		case FadeType.Alpha:
			SetAlphaOnObjects(amount);
			foreach(ScreenFader fader in fadingLayers){
				fader.SetAlphaOnObjects(amount);
			}
			break;
		case FadeType.Color:
			// Color mode clamps the amount; e.g. 0.5 gives mid grey on every element.
			Color c = Color.Lerp(Color.black, Color.white, Mathf.Clamp01(amount));
			SetColorOnObjects(c);
			foreach(ScreenFader fader in fadingLayers){
				fader.SetColorOnObjects(c);
			}
			break;
		}
	}

	public void SetColorOnObjects(Color c){
		foreach(GUIEd_Object obj in fadingElements){
			if(obj.imageData != null){
				obj.imageData.colorInShader = c;
			}
			if(obj.textData != null){
				obj.textData.colorInShader = c;
			}
		}
	}

	public void SetAlphaOnObjects(float a){
		foreach(GUIEd_Object obj in fadingElements){
			if(obj.imageData != null){
				obj.imageData.alphaInShader = a;
			}
			if(obj.textData != null){
				obj.textData.alphaInShader = a;
			}
		}
	}

	void Update(){
		if(!active) return;
		float amount = 0;
		switch(state){
		case State.FadeIn:
			time += Time.deltaTime;
			amount = time/fadeTime;
			if(invert){
				amount = 1 - amount;
			}
			SetFade (amount);
			if(time > fadeTime){
				// A showTime of 0 or less finishes right after fade-in, skipping the hold and
				// fade-out.
				if(showTime <= 0){
					Finish();
				} else {
					state = State.Wait;
					time = 0;
				}
			}
			break;
		case State.Wait:
			time += Time.deltaTime;
			if(time > showTime){
				state = State.FadeOut;
				time = 0;
			} else if(Input.anyKey && time > skipTime){
				Finish();
			}
			break;
		case State.FadeOut:
			time += Time.deltaTime;
			amount = time/fadeTime;
			if(!invert){
				amount = 1 - amount;
			}
			SetFade (amount);
			if(time > fadeTime){
				Finish();
			}
			break;
		}
	}

	/// <summary>
	/// Back in None, Update changes nothing until the next activation.
	/// </summary>
	void Finish(){
		state = State.None;
		if(onComplete != null){
			onComplete.SendSignals(this);
		}
	}
}
