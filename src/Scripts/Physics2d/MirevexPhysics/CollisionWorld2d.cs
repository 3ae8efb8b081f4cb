// MirevexPhysics (the game's own 2-D collision layer): box colliders, pair detection, contacts.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// Each step, the colliders are split into dynamic and static by their owner's IsStatic, and
	/// pairs are tested by box overlap. A contact lasts across steps, keyed by its collider pair,
	/// and ends in the first step that no longer finds it. With one flat list, every dynamic
	/// collider is tested against every other and against every static one.
	/// </summary>
	public class CollisionWorld2d
	{
		// A vertical normal wins unless the horizontal penetration is smaller by more than this, so a body
		// resting a little way into the floor (push-out skin 0.01 + one step of gravity) does not snag on the
		// seam between two boxes laid side by side.
		const float VerticalNormalBias = 0.05f;

		/// <summary>
		/// Zero or a negative value means no cap.
		/// </summary>
		readonly int _maxContacts;

		readonly List<Collider2d> _colliders = new List<Collider2d>();
		readonly List<Collider2d> _removePending = new List<Collider2d>();
		readonly List<Action> _onBegin = new List<Action>();
		readonly List<Action<float>> _onEnd = new List<Action<float>>();

		/// <summary>
		/// Holds one Contact2d per pair for as long as the pair keeps overlapping. _liveContacts
		/// holds the same contacts as a list, which is walked to end stale ones; _stepContacts
		/// holds only those found this step.
		/// </summary>
		readonly Dictionary<long, Contact2d> _contactMap = new Dictionary<long, Contact2d>();
		readonly List<Contact2d> _liveContacts = new List<Contact2d>();
		readonly List<Contact2d> _stepContacts = new List<Contact2d>();

		// per-step scratch
		readonly List<Collider2d> _dynamic = new List<Collider2d>();
		readonly List<Collider2d> _static = new List<Collider2d>();
		readonly List<Action> _beginCalls = new List<Action>();
		readonly List<Action<float>> _endCalls = new List<Action<float>>();
		readonly Collision2d.Result _resultA = new Collision2d.Result();
		readonly Collision2d.Result _resultB = new Collision2d.Result();

		/// <summary>
		/// When the filter returns false, the pair is skipped completely: no callbacks and no
		/// contact.
		/// </summary>
		Func<Collider2d, Collider2d, bool> _collisionFilter;
		bool _isUpdating;
		/// <summary>
		/// Stamped on each contact found. A contact whose stamp differs from the current step has
		/// ended.
		/// </summary>
		int _step;
		bool _isContactCapWarned;

		// The static partition tree settings are accepted; a flat list does the job.
		public CollisionWorld2d(int maxStaticTreeDepth, int maxStaticTreeNodeSize, int maxContacts)
		{
			// Example: a maxContacts of 0 becomes int.MaxValue, so nothing is dropped.
			_maxContacts = maxContacts > 0 ? maxContacts : int.MaxValue;
			IsStaticCollisionEnabled = true;
			IsDynamicCollisionEnabled = true;
		}

		public Func<Collider2d, Collider2d, bool> CollisionFilter
		{
			set { _collisionFilter = value; }
		}

		// dynamic (non-static) against static pairs
		public bool IsStaticCollisionEnabled { get; set; }

		// dynamic against dynamic pairs
		public bool IsDynamicCollisionEnabled { get; set; }

		// Contacts found by the last OnUpdate.
		public IEnumerable<Contact2d> Contacts
		{
			// The same list is cleared and refilled by the next OnUpdate.
			get { return _stepContacts; }
		}

		public void AddCollider(Collider2d collider)
		{
			if (collider == null) {
				return;
			}
			// Adding a collider that is already in this world only cancels a pending removal.
			if (collider._world == this) {
				if (collider._isRemovePending) {
					collider._isRemovePending = false;
					_removePending.Remove(collider);
				}
				return;
			}
			if (collider._world != null) {
				Debug.LogError("[CollisionWorld2d] Collider is already in another collision world");
				return;
			}

			// The world is set before OnAddRemove, so the owner already sees the collider as a
			// member.
			collider._world = this;
			_colliders.Add(collider);
			collider.UpdateTransform();
			if (collider.Owner != null) {
				collider.Owner.OnAddRemove(this, true);
			}
		}

		// Safe during OnUpdate (owner callbacks): the collider then leaves at the end of the step.
		public void RemoveCollider(Collider2d collider)
		{
			if (collider == null || collider._world != this || collider._isRemovePending) {
				return;
			}
			// During a step, removal is deferred so that _colliders does not change while it is
			// being iterated.
			if (_isUpdating) {
				collider._isRemovePending = true;
				_removePending.Add(collider);
			} else {
				RemoveNow(collider);
			}
		}

		public void SetOnBeginCollisionDetection(Action callback, bool isAdd)
		{
			if (isAdd) {
				// Duplicates are ignored, so a callback runs at most once per step.
				if (!_onBegin.Contains(callback)) _onBegin.Add(callback);
			} else {
				_onBegin.Remove(callback);
			}
		}

		public void SetOnEndCollisionDetection(Action<float> callback, bool isAdd)
		{
			if (isAdd) {
				if (!_onEnd.Contains(callback)) _onEnd.Add(callback);
			} else {
				_onEnd.Remove(callback);
			}
		}

		/// <summary>
		/// The order within a step is: begin callbacks, pair detection, ending stale contacts, end
		/// callbacks given dt, then any deferred removals.
		/// </summary>
		public void OnUpdate(float dt)
		{
			_isUpdating = true;
			++_step;
			try {
				// callbacks registered at the start of the step get both calls
				_beginCalls.Clear();
				// Copies are taken so that callbacks which add or remove callbacks do not alter
				// the current step.
				_beginCalls.AddRange(_onBegin);
				_endCalls.Clear();
				_endCalls.AddRange(_onEnd);

				foreach (Action cb in _beginCalls) {
					cb();
				}

				DetectCollisions();
				EndStaleContacts();

				foreach (Action<float> cb in _endCalls) {
					cb(dt);
				}
			} finally {
				// This runs even if a callback throws, so the world never stays in updating mode.
				_isUpdating = false;
				if (_removePending.Count > 0) {
					// The pending list is copied and cleared first, because each RemoveNow calls
					// owner callbacks.
					Collider2d[] pending = _removePending.ToArray();
					_removePending.Clear();
					foreach (Collider2d c in pending) {
						c._isRemovePending = false;
						RemoveNow(c);
					}
					// no response against colliders that left during the step
					_stepContacts.RemoveAll(IsEnded);
				}
			}
		}

		/// <summary>
		/// The results list is cleared first. Touches is inclusive, so a box that only shares an
		/// edge with the query counts. isIncludeNonDynamic selects static owners, and phantoms are
		/// triggers.
		/// </summary>
		public void FindOverlappingColliders(Bounds2d bounds, int layer, bool isIncludeDynamic, bool isIncludeNonDynamic, bool isIncludePhantoms, List<Collider2d> results)
		{
			results.Clear();
			// Invalid bounds, such as Bounds2d.Invalid never grown, give no results.
			if (!bounds.IsValid) {
				return;
			}
			// layer: the asking object's Unity layer, checked against the layer collision matrix
			bool isLayerFilter = layer >= 0 && layer < 32;

			foreach (Collider2d c in _colliders) {
				if (c._isRemovePending || !c.IsInitialised || c.Owner == null || !c.Owner.IsEnabled) {
					continue;
				}
				if (c.IsTrigger && !isIncludePhantoms) {
					continue;
				}
				if (!(c.Owner.IsStatic ? isIncludeNonDynamic : isIncludeDynamic)) {
					continue;
				}
				// Uses Unity's layer collision matrix. A layer outside 0 to 31, such as -1, turns
				// this filter off.
				if (isLayerFilter && Physics.GetIgnoreLayerCollision(layer, c.Owner.Layer)) {
					continue;
				}
				if (bounds.Touches(c._bounds)) {
					results.Add(c);
				}
			}
		}

		public void DebugRenderColliders(Func<Vector3, Vector3> toScene, bool isIncludeStatic)
		{
			foreach (Collider2d c in _colliders) {
				if (!c.IsInitialised || c.Owner == null) {
					continue;
				}
				bool isStatic = c.Owner.IsStatic;
				if (isStatic && !isIncludeStatic) {
					continue;
				}
				// Precedence: disabled is grey, then trigger yellow, then static blue, otherwise
				// green.
				Color colour = !c.Owner.IsEnabled ? Color.grey : c.IsTrigger ? Color.yellow : isStatic ? Color.blue : Color.green;
				DrawBox(toScene, c._bounds, colour);
			}
		}

		public void DebugRenderContacts(Func<Vector3, Vector3> toScene, float normalLength)
		{
			foreach (Contact2d contact in _stepContacts) {
				Vector3 p = contact._position;
				Vector3 n = contact._normal;
				// Solid contacts are drawn red and non-solid ones cyan.
				Debug.DrawLine(toScene(p), toScene(p + n * normalLength), contact._isSolid ? Color.red : Color.cyan);
			}
		}

		// Flat list: the one "node" is the box around all static colliders.
		public void DebugRenderStaticCollision(Func<Vector3, Vector3> toScene, bool isDrawNodes, bool isDrawEmptyNodes, bool isDrawColliders)
		{
			// Starts invalid, so no node box is drawn when there are no static colliders.
			Bounds2d all = Bounds2d.Invalid;
			foreach (Collider2d c in _colliders) {
				if (!c.IsInitialised || c.Owner == null || !c.Owner.IsStatic) {
					continue;
				}
				all.AddPoint(c._bounds._min);
				all.AddPoint(c._bounds._max);
				if (isDrawColliders) {
					DrawBox(toScene, c._bounds, Color.blue);
				}
			}
			if (isDrawNodes && all.IsValid) {
				DrawBox(toScene, all, Color.magenta);
			}
		}


		void DetectCollisions()
		{
			_stepContacts.Clear();
			_dynamic.Clear();
			_static.Clear();

			foreach (Collider2d c in _colliders) {
				// IsStatic/IsEnabled are read afresh every step (motion type changes are not announced)
				if (c._isRemovePending || !c.IsInitialised || c.Owner == null || !c.Owner.IsEnabled) {
					continue;
				}
				(c.Owner.IsStatic ? _static : _dynamic).Add(c);
			}

			// dynamic pairs first: a push-out along a normal replaces an earlier opposite one (PhysicsBody
			// _AddCollisionResponseDeltaPosition), so the static pairs come last and a body pressed down by another
			// one on top of it stays out of the ground
			for (int i = 0; i < _dynamic.Count; ++i) {
				// The pairs run j > i, so each dynamic pair is tested once; with 3 dynamic
				// colliders that is (0,1), (0,2), (1,2). Static colliders are never tested against
				// each other.
				if (IsDynamicCollisionEnabled) {
					for (int j = i + 1; j < _dynamic.Count; ++j) {
						TestPair(_dynamic[i], _dynamic[j]);
					}
				}
			}
			for (int i = 0; i < _dynamic.Count; ++i) {
				if (IsStaticCollisionEnabled) {
					for (int j = 0; j < _static.Count; ++j) {
						TestPair(_dynamic[i], _static[j]);
					}
				}
			}
		}

		void TestPair(Collider2d a, Collider2d b)
		{
			// The same check runs again after the owner callbacks, because those can remove either
			// collider.
			if (a._isRemovePending || b._isRemovePending) {
				return;
			}
			Bounds2d ba = a._bounds;
			Bounds2d bb = b._bounds;
			// Overlap is strict: boxes that only share an edge make no contact.
			if (!ba.Overlaps(bb)) {
				return;
			}
			if (_collisionFilter != null && !_collisionFilter(a, b)) {
				return;
			}

			// minimum-penetration axis, normal pushes A out of B (exact axis-aligned unit vectors)
			float pushLeft = ba._max.x - bb._min.x;
			float pushRight = bb._max.x - ba._min.x;
			float pushDown = ba._max.y - bb._min.y;
			float pushUp = bb._max.y - ba._min.y;
			// Example: A from (0,0.95) to (1,1.95), B from (0.5,0) to (3,1). That gives pushLeft
			// 0.5, pushRight 3, pushDown 1.95 and pushUp 0.05, so penX is 0.5 and penY 0.05. The
			// result is normal (0,1) with penetration 0.05.
			float penX = Mathf.Min(pushLeft, pushRight);
			float penY = Mathf.Min(pushUp, pushDown);

			Vector2 normal;
			float penetration;
			if (penY <= penX + VerticalNormalBias) {
				if (pushUp <= pushDown) {
					normal = new Vector2(0f, 1f);
					penetration = pushUp;
				} else {
					normal = new Vector2(0f, -1f);
					penetration = pushDown;
				}
			} else {
				if (pushRight <= pushLeft) {
					normal = new Vector2(1f, 0f);
					penetration = pushRight;
				} else {
					normal = new Vector2(-1f, 0f);
					penetration = pushLeft;
				}
			}

			// The contact point is the centre of the overlap rectangle; in the example above, x
			// from 0.5 to 1 and y from 0.95 to 1 give (0.75, 0.975).
			Vector2 position = new Vector2(
				0.5f * (Mathf.Max(ba._min.x, bb._min.x) + Mathf.Min(ba._max.x, bb._max.x)),
				0.5f * (Mathf.Max(ba._min.y, bb._min.y) + Mathf.Min(ba._max.y, bb._max.y)));

			// _resultA and _resultB are shared and overwritten by the next pair, so owners should
			// read them only during the call.
			_resultA._normal = normal;
			_resultA._position = position;
			_resultA._penetration = penetration;
			_resultA._time = 0.0f;
			_resultB._normal = new Vector2(0f - normal.x, 0f - normal.y);
			_resultB._position = position;
			_resultB._penetration = penetration;
			_resultB._time = 0.0f;

			// both owners hear of it (gameplay effects); a false from either means no physical contact
			bool isAllowedA = a.Owner.OnCollisionDetected(b, _resultA);
			bool isAllowedB = b.Owner.OnCollisionDetected(a, _resultB);
			// A trigger never makes a solid contact, whatever the owners answer.
			bool isSolid = isAllowedA && isAllowedB && !a.IsTrigger && !b.IsTrigger;

			// If a callback removed either collider, no contact is recorded this step.
			if (a._isRemovePending || b._isRemovePending) {
				return;
			}

			// The warning is logged once for the life of the world; the flag is never reset.
			if (_stepContacts.Count >= _maxContacts) {
				if (!_isContactCapWarned) {
					_isContactCapWarned = true;
					Debug.LogWarning("[CollisionWorld2d] More than " + _maxContacts + " contacts in one step; the rest are dropped");
				}
				return;
			}

			long key = PairKey(a, b);
			Contact2d contact;
			// A contact is new only in the first step of an overlap; after that, its fields are
			// refreshed.
			bool isNew = !_contactMap.TryGetValue(key, out contact);
			if (isNew) {
				contact = new Contact2d(a, b);
				_contactMap.Add(key, contact);
				_liveContacts.Add(contact);
				a._contacts.Add(contact);
				b._contacts.Add(contact);
			}

			// The contact keeps its normal relative to its own ColliderA. That collider can be b,
			// when the pair comes in the other order than in the step that made the contact.
			contact._normal = contact.ColliderA == a ? normal : _resultB._normal;
			contact._position = position;
			contact._penetration = penetration;
			contact._isSolid = isSolid;
			contact._lastStep = _step;
			_stepContacts.Add(contact);

			// OnBeginContact runs after the contact is stored, so both owners already find it in
			// ContactList.
			if (isNew) {
				a.Owner.OnBeginContact(b);
				b.Owner.OnBeginContact(a);
			}
		}

		void EndStaleContacts()
		{
			// Walks backwards because EndContact removes entries. The index check keeps i valid if
			// callbacks shrink the list by more than one.
			for (int i = _liveContacts.Count - 1; i >= 0; --i) {
				if (i < _liveContacts.Count && _liveContacts[i]._lastStep != _step) {
					EndContact(_liveContacts[i]);
				}
			}
		}

		void EndContact(Contact2d contact)
		{
			Collider2d a = contact.ColliderA;
			Collider2d b = contact.ColliderB;
			// Removing from the map first means a contact that has already ended returns here, so
			// the end callbacks run once.
			if (!_contactMap.Remove(PairKey(a, b))) {
				return;
			}
			_liveContacts.Remove(contact);
			a._contacts.Remove(contact);
			b._contacts.Remove(contact);
			if (a.Owner != null) a.Owner.OnEndContact(b);
			if (b.Owner != null) b.Owner.OnEndContact(a);
		}

		void RemoveNow(Collider2d collider)
		{
			// A copy is taken because EndContact removes from collider._contacts.
			Contact2d[] contacts = collider._contacts.ToArray();
			foreach (Contact2d contact in contacts) {
				EndContact(contact);
			}
			_colliders.Remove(collider);
			collider._world = null;
			if (collider.Owner != null) {
				collider.Owner.OnAddRemove(this, false);
			}
		}

		bool IsEnded(Contact2d contact)
		{
			return contact.ColliderA._world != this || contact.ColliderB._world != this;
		}

		/// <summary>
		/// The key is the same in either order. Example: ids 7 and 3 give (3 &lt;&lt; 32) | 7.
		/// </summary>
		static long PairKey(Collider2d a, Collider2d b)
		{
			int lo = Math.Min(a._id, b._id);
			int hi = Math.Max(a._id, b._id);
			return ((long)lo << 32) | (uint)hi;
		}

		static void DrawBox(Func<Vector3, Vector3> toScene, Bounds2d b, Color colour)
		{
			Vector3 p0 = toScene(new Vector3(b._min.x, b._min.y, 0f));
			Vector3 p1 = toScene(new Vector3(b._max.x, b._min.y, 0f));
			Vector3 p2 = toScene(new Vector3(b._max.x, b._max.y, 0f));
			Vector3 p3 = toScene(new Vector3(b._min.x, b._max.y, 0f));
			Debug.DrawLine(p0, p1, colour);
			Debug.DrawLine(p1, p2, colour);
			Debug.DrawLine(p2, p3, colour);
			Debug.DrawLine(p3, p0, colour);
		}
	}
}
