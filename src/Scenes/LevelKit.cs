using UnityEngine;

namespace Scenes
{
	// Builder bits shared by the level, game-setup and pool scenes: plain nodes, physics worlds and boxes the
	// physics reads (BoxCollider size at unit scale), blank placeholder art.
	public static class LevelKit
	{
		// A plain object at a world position (parent may be null).
		public static GameObject Node(Transform parent, string name, Vector3 position)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.parent = parent;
			}
			go.transform.position = position;
			return go;
		}

		// A physics plane at position (x along the level, y up); bodies falling below floorY (world space) hit its floor.
		public static PhysicsWorld World(string name, Vector3 position, float gravity, float floorY)
		{
			GameObject go = Node(null, name, position);
			PhysicsWorld world = go.AddComponent<PhysicsWorld>();
			world._gravityMag = gravity;
			world._maxStaticCollisionTreeDepth = 4;
			world._maxContacts = 200;
			world._floorMarker = Node(go.transform, "FloorMarker", new Vector3(position.x, floorY, position.z)).transform;
			return world;
		}

		// A BoxCollider + PhysicsBody on go; world may be null (a pooled body is put in a world when it is used).
		public static PhysicsBody Body(GameObject go, PhysicsBody.EMotionType motion, Vector3 size, float mass, PhysicsWorld world)
		{
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;

			PhysicsBody body = go.AddComponent<PhysicsBody>();
			body._motionType = motion;
			body._mass = mass;
			body._physicsWorld = world;
			return body;
		}

		// A static box of level geometry (ground, wall, platform) centred at a world position, in world.
		public static PhysicsBody StaticBox(Transform parent, string name, PhysicsWorld world, Vector3 centre, Vector3 size)
		{
			GameObject go = Node(parent != null ? parent : world.transform, name, centre);
			PhysicsBody body = Body(go, PhysicsBody.EMotionType.Static, size, 0f, world);
			Placeholder(go);
			return body;
		}

		// A dynamic body in no world yet (pooled characters, enemies, projectiles); its box stands on the object's origin.
		public static PhysicsBody Dynamic(GameObject go, Vector3 size, float mass)
		{
			PhysicsBody body = Body(go, PhysicsBody.EMotionType.Dynamic, size, mass, null);
			go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f * size.y, 0f);
			return body;
		}

		// Blank art: a mesh renderer with an empty mesh and material.
		public static MeshRenderer Placeholder(GameObject go)
		{
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.sharedMesh = new Mesh();
			MeshRenderer renderer = go.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = new Material();
			renderer.sharedMaterial.name = go.name;
			return renderer;
		}
	}
}
