/*
 * Drives the terrain's rock pushers. They are collected once in Awake from child objects, reset
 * whenever PlayIntro starts the terrain animation, and updated every frame in Update.
 */
using UnityEngine;

public class BMTerrain : MonoBehaviour {

	public SpriteMask Mask;
	public SpriteMask[] Masks;

	private RockPusher[] m_rockPushers;
	// Use this for initialization
	void Awake () 
	{
		m_rockPushers = GetComponentsInChildren<RockPusher>();
	}
	
	public void PlayIntro()
	{
		GetComponent<Animation>().Play("TerrainAnimation");
		
		foreach (RockPusher pusher in m_rockPushers)
		{ 
			pusher.ResetRock();
		}
	}
	
	// Update is called once per frame
	void Update () {
	
		foreach (RockPusher pusher in m_rockPushers)
		{ 
			pusher.UpdateRock();
		}
	}
}
