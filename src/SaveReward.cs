using System;
using UnityEngine;

/// <summary>
/// One object placed in the room, saved with the main model. The transform is kept as plain floats
/// so the binary save needs nothing from the engine; the getters rebuild the vectors.
/// </summary>
[Serializable]
public class SaveReward {

	private string name;

	private float posX, posY, posZ;

	private float rotX, rotY, rotZ;

	private float scaleX, scaleY, scaleZ;

	public SaveReward(string name, Vector3 pos, Vector3 rot, Vector3 scale) {
		this.name = name;
		posX = pos.x; posY = pos.y; posZ = pos.z;
		rotX = rot.x; rotY = rot.y; rotZ = rot.z;
		scaleX = scale.x; scaleY = scale.y; scaleZ = scale.z;
	}

	public string GetName { get { return name; } }

	public Vector3 GetPosition { get { return new Vector3(posX, posY, posZ); } }

	/// <summary>
	/// Euler angles in degrees.
	/// </summary>
	public Vector3 GetRotation { get { return new Vector3(rotX, rotY, rotZ); } }

	public Vector3 GetScale { get { return new Vector3(scaleX, scaleY, scaleZ); } }
}
