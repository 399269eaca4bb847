/*
 * Hides its GameObject on Awake and labels the attached SpriteText with a fixed build string.
 */
using System;
using UnityEngine;

[Serializable]
public class BuildVersion : MonoBehaviour
{
	public BuildVersion() {}

	public virtual void Awake()
	{
		this.gameObject.active = false;

		SpriteText txt = this.gameObject.GetComponent(typeof(SpriteText)) as SpriteText;
		txt.text = "Build_Custom";
	}

	public virtual void Main() {}
}
