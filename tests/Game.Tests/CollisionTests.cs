using System.Linq;
using MirevexPhysics;
using UnityEngine;
using Xunit;

// The collision layer (MirevexPhysics.CollisionWorld2d) in-process, with plain owners: the rules the bodies rest on
// that no run of the program shows.
[Collection("in-process")]
public class CollisionTests
{
	// a box whose owner allows every contact and counts its begin/end calls
	class Box : Collider2d.IOwner
	{
		public readonly Collider2d collider;
		public int begins, ends;

		/// <summary>
		/// Adds itself to world at once. The boxes of these tests touch when their centres are 0.9
		/// apart and part when they are 3 apart.
		/// </summary>
		public Box(CollisionWorld2d world, float x, float y, bool isStatic, bool isTrigger = false)
		{
			IsStatic = isStatic;
			Transform = new Transform2d { Position = new Vector2(x, y) };
			collider = new Collider2d(this);
			collider.Initialise(ColliderShape.Box, Vector2.zero, new Vector2(0.5f, 0.5f), isTrigger);
			world.AddCollider(collider);
		}

		public void MoveTo(float x, float y)
		{
			// The Transform is replaced, not changed in place, so the collider is told of the move
			// after it. The next OnUpdate judges contacts from the new place.
			Transform = new Transform2d { Position = new Vector2(x, y) };
			collider.OnOwnerPositionChanged(true);
		}

		public Transform2d Transform { get; private set; }
		public bool IsStatic { get; private set; }
		public bool IsEnabled { get { return true; } }
		public int Layer { get { return 0; } }
		public void OnAddRemove(CollisionWorld2d world, bool isAdd) { }
		public bool OnCollisionDetected(Collider2d other, Collision2d.Result result) { return true; }
		public void OnBeginContact(Collider2d other) { begins++; }
		public void OnEndContact(Collider2d other) { ends++; }
	}

	// a PhysicsBody of the default mass (0), its box centred on (x, y), in world
	static PhysicsBody Body(PhysicsWorld world, PhysicsBody.EMotionType motion, float x, float y, float width = 1f, float height = 1f)
	{
		GameObject go = new GameObject("Body");
		// Parented to the world, so destroying the world at the end of a test takes its bodies
		// with it.
		go.transform.parent = world.transform;
		go.transform.position = new Vector3(x, y, 0f);
		go.AddComponent<BoxCollider>().size = new Vector3(width, height, 1f);
		PhysicsBody body = go.AddComponent<PhysicsBody>();
		body.MotionType = motion;
		world.AddBody(body);
		return body;
	}

	// Bodies whose mass is left at 0 count as unit mass (PhysicsBody._invMass): two that overlap part by halves, one
	// sliding on the ground slows by friction, and a falling one lands when its bottom, not its centre, meets the ground.
	[Fact]
	public void BodiesOfTheDefaultMassPartSlowAndLand()
	{
		PhysicsWorld world = new GameObject("World").AddComponent<PhysicsWorld>();
		world._gravityMag = 20f;
		Body(world, PhysicsBody.EMotionType.Static, 0f, -1f, 20f, 2f);	// the ground, its top at y 0
		PhysicsBody a = Body(world, PhysicsBody.EMotionType.Dynamic, -0.4f, 0.45f), b = Body(world, PhysicsBody.EMotionType.Dynamic, 0.4f, 0.45f);
		PhysicsBody falling = Body(world, PhysicsBody.EMotionType.Dynamic, 5f, 1f);

		a.OnBeginCollisionRepsonse();
		b.OnBeginCollisionRepsonse();
		// a and b overlap by 0.2: their centres are 0.8 apart and each is 1 wide. Each moves about
		// half of that, away from the other along the normal.
		PhysicsBody.DoCollisionResponse2(a, b, new Collision2d.Result { _normal = new Vector2(-1f, 0f), _penetration = 0.2f }, 0.02f);
		a.OnEndCollisionResponse();
		b.OnEndCollisionResponse();
		Assert.Equal(-0.495f, a.Position.x, 3);
		Assert.Equal(0.495f, b.Position.x, 3);

		a.Velocity = new Vector2(-5f, 0f);
		world.CollisionWorld.OnUpdate(0.02f);
		a.OnPhysicsWorldUpdate(0.02f);
		Assert.Equal(-4.6f, a.Velocity.x, 3);	// 20 m/s² for 0.02 s

		falling.Velocity = new Vector2(0f, -10f);
		float height, time;
		// The bottom starts 0.5 above the ground, falling at 10 m/s with gravity 20. Solving 0.5 =
		// 10t + 10t² gives t ≈ 0.048, within the 0.06 s looked ahead.
		Assert.NotNull(falling.FindGround(0.06f, out height, out time));
		Assert.Equal(0.048f, time, 3);	// its centre would reach y 0 after 0.092 s
		// The world and its bodies are gone before the next in-process test.
		Object.DestroyImmediate(world.gameObject);
	}

	// A trigger (a pick-up or signal zone) is never solid, even when both owners allow the contact: it must not push bodies.
	[Fact]
	public void ATriggerContactIsNeverSolid()
	{
		CollisionWorld2d world = new CollisionWorld2d(4, 8, 0);
		Box body = new Box(world, 0f, 0.9f, false);
		new Box(world, 0f, 0f, true, true);
		new Box(world, 5f, 0.9f, false);
		new Box(world, 5f, 0f, true);

		world.OnUpdate(0.02f);

		Contact2d[] contacts = world.Contacts.ToArray();
		// One contact for each touching pair. The two pairs are 5 apart along x and never meet
		// each other.
		Assert.Equal(2, contacts.Length);
		// The moving box rests on the trigger, so that contact is the non-solid one.
		Assert.False(contacts.Single(c => c.ColliderA == body.collider || c.ColliderB == body.collider).IsSolid);
		Assert.Single(contacts, c => c.IsSolid);
	}

	// Begin and end are told once a touch, however many steps it lasts, and a removed collider ends its contacts once.
	[Fact]
	public void ContactsBeginAndEndOnceEach()
	{
		CollisionWorld2d world = new CollisionWorld2d(4, 8, 0);
		Box a = new Box(world, 0f, 0.9f, false);
		Box b = new Box(world, 0f, 0f, true);

		// Two steps of the same touch still give one begin on each side.
		world.OnUpdate(0.02f);
		world.OnUpdate(0.02f);
		Assert.Equal(1, a.begins);
		Assert.Equal(1, b.begins);
		Assert.Equal(0, a.ends);

		// At 3 apart the boxes no longer overlap, so the next step ends the contact. The step
		// after must not end it again.
		a.MoveTo(0f, 3f);
		world.OnUpdate(0.02f);
		world.OnUpdate(0.02f);
		Assert.Equal(1, a.ends);
		Assert.Equal(1, b.ends);

		a.MoveTo(0f, 0.9f);
		world.OnUpdate(0.02f);
		// Removed while a touches it again: by the next step that contact has ended once for each
		// side.
		world.RemoveCollider(b.collider);
		world.OnUpdate(0.02f);
		Assert.Equal(2, a.begins);
		Assert.Equal(2, a.ends);
		Assert.Equal(2, b.ends);
	}
}
