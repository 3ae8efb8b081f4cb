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
		Assert.Equal(2, contacts.Length);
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

		world.OnUpdate(0.02f);
		world.OnUpdate(0.02f);
		Assert.Equal(1, a.begins);
		Assert.Equal(1, b.begins);
		Assert.Equal(0, a.ends);

		a.MoveTo(0f, 3f);
		world.OnUpdate(0.02f);
		world.OnUpdate(0.02f);
		Assert.Equal(1, a.ends);
		Assert.Equal(1, b.ends);

		a.MoveTo(0f, 0.9f);
		world.OnUpdate(0.02f);
		world.RemoveCollider(b.collider);
		world.OnUpdate(0.02f);
		Assert.Equal(2, a.begins);
		Assert.Equal(2, a.ends);
		Assert.Equal(2, b.ends);
	}
}
