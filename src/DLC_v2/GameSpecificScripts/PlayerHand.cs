/*
 * A physics body for a hand that belongs to either a Player or an Enemy. Start moves the body into
 * its owner's physics world. Collisions pass to the owner's OnHandCollision unless the other body
 * has the owner's own tag.
 */
using UnityEngine;

public class PlayerHand : MonoBehaviour, PhysicsBody.IOwner 
{
	public Player player;
	public Enemy enemy;
	public PhysicsBody body;
	
	
	void PhysicsBody.IOwner.OnHitWorldFloor()
	{
	}


	
	void Awake ()
	{
		if ( body != null )
		{
			body.Owner = this;
		}
	}
	
	
	void Start ()
	{
		// Move the hand to an visually accurate spot and add it to our owners physics world
		// This initial position doesn't strictly matter

		body.ScenePosition = transform.position;


		// Removed from its current world first, so it is not left there when it is added to the
		// owner's world.
		if ( body.IsAddedToPhysicsWorld )
		{
			body.PhysicsWorldRef.RemoveBody(body, true);
		}  
		
		if ( player != null )
		{
			player._pPhysicsBody.PhysicsWorldRef.AddBody(body);
		}
		else if ( enemy != null )
		{
			enemy._pPhysicsBody.PhysicsWorldRef.AddBody(body);
		}
	}
	
	public float GetSurfaceFriction( Vector2 surfaceNormal )
	{
		return 0f;
	}


	public float GetSurfaceRestitution( Vector2 surfaceNormal )
	{
		return 0f;
	}


	public Vector2 GetSurfaceVelocity( Vector2 surfaceNormal )
	{
		return Vector2.zero;
	}


	public bool OnCollisionWith( PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result )
	{
		// A player's hand ignores Player-tagged bodies and an enemy's hand ignores Enemy-tagged
		// ones; the player takes precedence if both are set.
		if(otherBody.tag == "Player" )
		{
			if( player != null)
			{
				return false;
			}
		}		
		else if(otherBody.tag == "Enemy")
		{
			if(enemy != null)
			{
				return false;
			}
		}
		
		if(player != null)
		{
			return player.OnHandCollision(otherBody);
		}
		else if(enemy != null)
		{
			return enemy.OnHandCollision(otherBody);
		}
		
		return false;
	}
}
