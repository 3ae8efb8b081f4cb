/*
 * Keeps a single rig in the static _instance, together with references to its camera, light,
 * upgrade particle systems and animator. When a second rig wakes and its GameObject has the same
 * name as the current instance's, it removes only its own component and leaves the old rig in
 * charge. A rig with a different name destroys the old instance's whole GameObject and takes over.
 */
using UnityEngine;

public class GUI3DRig : UnityEngine.MonoBehaviour
{
	//-----------------------------------------------------------
	// VARIABLES
	//-----------------------------------------------------------
	static GUI3DRig  _instance = null;
	public Transform[] rootPositions;

	public Camera rigCamera;

	public Light directionalLightSource;


	// --------------------------------------------------------
	// Upgrade environment particles  
	// --------------------------------------------------------
	[System.Serializable]
	public class UpgradeEffects
	{
		/// <summary>
		/// Three slots each unless the serialized data gives other sizes.
		/// </summary>
		public ParticleSystem[] _particlesSpeed= new ParticleSystem[3];
		public ParticleSystem[] _particlesHealth= new ParticleSystem[3];
	}
	public UpgradeEffects		_upgradeEffects= new UpgradeEffects();


	// --------------------------------------------------------
	// Animation Controllers  
	// --------------------------------------------------------
	public Animator			_animator;			// parent player rig animator
	
	public static GUI3DRig _pInstance{ get{ return _instance; } set{ _instance = value; } }
	
	
	
	//Awake is called only once when the object exists 
	void Awake(){
		Debug.Log("A wild SceneRig has appeared: " + this.name);

		if( _instance != null)
		{
			if(_instance.gameObject.name == this.gameObject.name)
			{
				Debug.Log("Destroy A");
				Destroy(this);
				return;
			}
			else
			{
				Debug.Log("Destroy B");
				Destroy(_instance.gameObject);
			}

		}
		
		_instance = this;
		
		Debug.Log("~SceneRig::Awake()");

	}//end function Awake
	
	
}//end CLASS
