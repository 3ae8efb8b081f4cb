/*
 * Benchmarks a PhysicsWorld's point and direction conversions between scene and physics space.
 * Setting _trigger runs the chosen test on the next Update and then clears it, so each setting
 * runs the test once. TestTransforms times four loops of _numIterations calls each with
 * Time.realtimeSinceStartup and logs every duration in milliseconds.
 */
using UnityEngine;


public class PhysicsTest : MonoBehaviour {
	public enum TestId {
		NoTest,
		TestTransforms
	}

	public TestId _testId;
	public PhysicsWorld _physicsWorld;
	public int _numIterations;
	public bool _trigger;

	#region c_lifetime
	// Update is called once per frame
	void Update() {
		if (_trigger) {
			StartTest();
			_trigger = false;
		}
	}
	#endregion


	#region c_public_interface
	public void StartTest() {
		// NoTest, like any value without a case, does nothing.
		switch (_testId) {
		case TestId.TestTransforms:
			TestTransforms();
			break;
		}
	}
	#endregion


	#region c_private
	void TestTransforms() {
		// Without an assigned world, nothing is timed or logged.
		if (_physicsWorld != null) {
			Vector3 v1 = new Vector3(Random.Range(-100.0f, 100.0f), Random.Range(-100.0f, 100.0f), Random.Range(-100.0f, 100.0f));
			Vector3 v2 = new Vector3(Random.Range(-100.0f, 100.0f), Random.Range(-100.0f, 100.0f), Random.Range(-100.0f, 100.0f));
			Vector3 v3;

			float s1 = Time.realtimeSinceStartup;

			for (int i = 0; i < _numIterations; ++i) {
				v2 = _physicsWorld.SceneToPhysicsPoint(v1);
				// Each output becomes the next input, so the loop chains conversions instead of
				// repeating one value.
				v1 = v2;
			}

			float s2 = Time.realtimeSinceStartup;
			// Seconds times 1000 gives milliseconds with three decimals; for example, 0.0125 s
			// logs 12.500.
			Debug.Log("[PhysicsTest.TestTransforms] SceneToPhysicsPoint x " + _numIterations + ": " + ((s2 - s1) * 1000.0f).ToString("F3"));

			s1 = Time.realtimeSinceStartup;


			for (int i = 0; i < _numIterations; ++i) {
				// v1 and v2 start from the point loop's last values, and each result shifts in, so
				// both the direction and the reference point keep changing.
				v3 = _physicsWorld.SceneToPhysicsDirection(v1, v2);
				v1 = v2;
				v2 = v3;
			}

			s2 = Time.realtimeSinceStartup;
			Debug.Log("[PhysicsTest.TestTransforms] SceneToPhysicsDirection x " + _numIterations + ": " + ((s2 - s1) * 1000.0f).ToString("F3"));
			s1 = Time.realtimeSinceStartup;

			
			for (int i = 0; i < _numIterations; ++i) {
				v2 = _physicsWorld.PhysicsToScenePoint(v1);
				v1 = v2;
			}
			
			s2 = Time.realtimeSinceStartup;
			Debug.Log("[PhysicsTest.TestTransforms] PhysicsToScenePoint x " + _numIterations + ": " + ((s2 - s1) * 1000.0f).ToString("F3"));
			
			s1 = Time.realtimeSinceStartup;
			
			
			for (int i = 0; i < _numIterations; ++i) {
				v3 = _physicsWorld.PhysicsToSceneDirection(v1, v2);
				v1 = v2;
				v2 = v3;
			}
			
			s2 = Time.realtimeSinceStartup;
			Debug.Log("[PhysicsTest.TestTransforms] PhysicsToSceneDirection x " + _numIterations + ": " + ((s2 - s1) * 1000.0f).ToString("F3"));

		}
	}
	#endregion
}
