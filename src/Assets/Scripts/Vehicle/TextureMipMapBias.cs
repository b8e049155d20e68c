/*
 * Applies one mip map bias to every listed texture, once at Start.
 */
using UnityEngine;

public class TextureMipMapBias : MonoBehaviour
{
	public Texture[] Textures;
	public float Bias;

	// Use this for initialization
	void Start ()
	{
		foreach (Texture tex in Textures)
		{
			tex.mipMapBias = Bias;
		}
	}
}
