// MirevexPhysics (the game's own 2-D collision layer): a box collider that follows its owner.
using System.Collections.Generic;
using UnityEngine;

namespace MirevexPhysics
{
	public enum ColliderShape
	{
		Box
	}

	/// <summary>
	/// Box collider for one owner. Its bounds are kept in world space as the owner's position plus
	/// the offset, grown by the extents on each side. CollisionWorld2d reads _bounds as they stand,
	/// so UpdateTransform must run after every move.
	/// </summary>
	public class Collider2d
	{
		/// <summary>
		/// CollisionWorld2d reads IsStatic and IsEnabled afresh each step. A false from
		/// OnCollisionDetected leaves the contact non-solid. The Begin and End calls mark the first
		/// and last step in which a pair overlaps.
		/// </summary>
		public interface IOwner
		{
			Transform2d Transform { get; }
			bool IsStatic { get; }
			bool IsEnabled { get; }
			int Layer { get; }

			void OnAddRemove(CollisionWorld2d world, bool isAdd);
			bool OnCollisionDetected(Collider2d otherCollider, Collision2d.Result collisionResult);
			void OnBeginContact(Collider2d otherCollider);
			void OnEndContact(Collider2d otherCollider);
		}

		public Transform2d _cachedTransform;
		public Bounds2d _bounds;

		readonly IOwner _owner;
		Vector2 _offset;
		Vector2 _extents;
		bool _isTrigger;
		bool _isInitialised;

		/// <summary>
		/// Comes from a static counter, so the first collider gets 1. CollisionWorld2d packs two
		/// ids into one pair key.
		/// </summary>
		internal readonly int _id;
		internal CollisionWorld2d _world;
		internal bool _isRemovePending;
		/// <summary>
		/// Filled and emptied by CollisionWorld2d; each live contact sits in the lists of both its
		/// colliders.
		/// </summary>
		internal readonly List<Contact2d> _contacts = new List<Contact2d>();

		static int _nextId;

		public Collider2d(IOwner owner)
		{
			_owner = owner;
			_id = ++_nextId;
			// An Invalid box overlaps and touches nothing, because its min is above its max. This
			// lasts until UpdateTransform first runs.
			_bounds = Bounds2d.Invalid;
		}

		public Vector2 Offset { get { return _offset; } }
		public Vector2 Extents { get { return _extents; } }
		public Vector2 Centre { get { return _cachedTransform.Position + _offset; } }
		public Bounds2d Bounds { get { return _bounds; } }

		public IEnumerable<Contact2d> ContactList { get { return _contacts; } }

		internal IOwner Owner { get { return _owner; } }
		internal bool IsTrigger { get { return _isTrigger; } }
		internal bool IsInitialised { get { return _isInitialised; } }

		public void Initialise(ColliderShape shape, Vector2 offset, Vector2 extents, bool isTrigger)
		{
			_isTrigger = isTrigger;
			// Until this is set, the world skips the collider in detection, queries and debug
			// drawing.
			_isInitialised = true;
			SetOffsetExtents(offset, extents);
		}

		public void SetOffsetExtents(Vector2 offset, Vector2 extents)
		{
			_offset = offset;
			// half sizes; a mirrored (negative) scale must not turn the box inside out
			_extents = new Vector2(Mathf.Abs(extents.x), Mathf.Abs(extents.y));
			UpdateTransform();
		}

		public void OnOwnerPositionChanged(bool isInstantaneous)
		{
			UpdateTransform();
		}

		public bool IsOwnerType<T>()
		{
			return _owner is T;
		}

		public T OwnerAsType<T>() where T : class
		{
			return _owner as T;
		}

		/// <summary>
		/// Example: a position of (2,3), offset (0,1) and extents (0.5,1) give centre (2,4) and
		/// bounds (1.5,3) to (2.5,5). With no owner, the last cached transform is kept.
		/// </summary>
		internal void UpdateTransform()
		{
			if (_owner != null) {
				_cachedTransform = _owner.Transform;
			}
			Vector2 c = Centre;
			_bounds._min = c - _extents;
			_bounds._max = c + _extents;
		}
	}
}
