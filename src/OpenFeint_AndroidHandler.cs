/*
 * Empty MonoBehaviour with only a constructor and an empty Main method.
 */
using System;
using UnityEngine;

[Serializable]
public class OpenFeint_AndroidHandler : MonoBehaviour
{
	public OpenFeint_AndroidHandler() {}

	public virtual void Main() {}
}
