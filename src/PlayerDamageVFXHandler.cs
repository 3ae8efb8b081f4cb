/*
 * Flashes a character's materials red when hit and then returns them to black. A constructor for
 * either a Player or an Enemy copies each skinned material that has _Whiteout, so changes stay on
 * this character. StartWhiteout begins the flash, UpdateVFX must be called each frame to animate
 * and end it, and CancelAll stops it at once. Players get a 1.5 s sine flash with camera shake;
 * enemies get a 0.25 s eased flash.
 */
using UnityEngine;

public class PlayerDamageVFXHandler
{
	const float _cMinWhiteoutTimestep = 0.25f;
	const float _cFlashRate = 15;

	Player _player;
	Enemy _enemy;
	BetterList<Material> _playerMaterials;
	float _whiteoutStartTime;
	float _whiteoutEndTime;
	bool _updateWhiteout;
	Color _whiteOutColor = Color.red;

	public PlayerDamageVFXHandler(Player player)
	{
		_player = player;

		_playerMaterials = new BetterList<Material>();
		
		SkinnedMeshRenderer[] skinnedMeshRenderers = _player.GetComponentsInChildren<SkinnedMeshRenderer>();
		
		for(int i =0; i < skinnedMeshRenderers.Length; i++)
		{
			if(skinnedMeshRenderers[i].sharedMaterial.HasProperty("_Whiteout"))
			{
				// The copy is assigned back to the renderer, so the shared asset is left
				// untouched.
				Material material = new Material(skinnedMeshRenderers[i].sharedMaterial);
				skinnedMeshRenderers[i].material = material;
				_playerMaterials.Add(material);
			}
		}
	}

	public PlayerDamageVFXHandler(Enemy enemy)
	{
		_enemy = enemy;
		
		_playerMaterials = new BetterList<Material>();
		
		SkinnedMeshRenderer[] skinnedMeshRenderers = _enemy.GetComponentsInChildren<SkinnedMeshRenderer>();
		
		for(int i =0; i < skinnedMeshRenderers.Length; i++)
		{
			if(skinnedMeshRenderers[i].sharedMaterial.HasProperty("_Whiteout"))
			{
				Material material = new Material(skinnedMeshRenderers[i].sharedMaterial);
				skinnedMeshRenderers[i].material = material;
				_playerMaterials.Add(material);
			}
		}		
	}
	
	public void StartWhiteout()
	{		
		for(int i =0; i < _playerMaterials.Count; i++)
		{
			_playerMaterials[i].SetColor("_Whiteout", _whiteOutColor);
		}
		
		_whiteoutStartTime = Game.Instance._pTime;
		_updateWhiteout = true;

		if(_player != null)
		{
			Game.Instance.gameCamera._pCameraShake = true;
			_whiteoutEndTime = _whiteoutStartTime + 1.5f;
		}
		else
		{
			_whiteoutEndTime = _whiteoutStartTime + _cMinWhiteoutTimestep;
		}
	}

	public void CancelAll()
	{
		if(_updateWhiteout == true)
		{
			if(_player != null)
			{				
				// Cancelling also puts Time.timeScale back to 1 for players.
				Time.timeScale = 1.0f;
				Game.Instance.gameCamera._pCameraShake = false;
			}
			
			_updateWhiteout = false;

			for(int i =0; i < _playerMaterials.Count; i++)
			{
				_playerMaterials[i].SetColor("_Whiteout", Color.black);
			}

		}		
	}
	
	
	public void UpdateVFX()
	{
		if(_updateWhiteout == true)
		{
			float sinT = 1;
			
			if(_player != null)
			{
				// A sine at 15 rad/s mapped to the range 0 to 1: sin −1 gives full red, 0 gives
				// halfway, and 1 gives black. One cycle takes about 0.42 s.
				sinT = Mathf.Clamp01((Mathf.Sin(Game.Instance._pTime *_cFlashRate) +1 ) *0.5f );
			}
			else
			{				
				sinT = Easing.Wave(Easing.EaseType.In, Game.Instance._pTime - _whiteoutStartTime, _cMinWhiteoutTimestep, 1, 0, 1, Easing.FadeType.Flash);
			}
						
			if(Game.Instance._pTime > _whiteoutEndTime)
			{
				// Past the end time, the final frame writes black and updating stops.
				sinT = 1;
				_updateWhiteout = false;				
			}
			
			Color color = Color.Lerp(_whiteOutColor, Color.black, sinT);
			
			if(Game.Instance._pInActionSequence == true)
			{
				color = Color.black;
			}

			// Shake stops on the first frame sinT exceeds 0.2, not at the end time.
			if(sinT > 0.2f)
			{				
				if(_player != null)
				{
					Game.Instance.gameCamera._pCameraShake = false;
				}
			}

			for(int i =0; i < _playerMaterials.Count; i++)
			{
				_playerMaterials[i].SetColor("_Whiteout", color);
			}
		}		
	}
}
