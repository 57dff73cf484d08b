/*
 * Lists the states of a web transfer, from downloading or uploading to paused, completed or
 * failed.
 */
using UnityEngine;


public enum WebStatus
{
	Undefined,
	Downloading,
	Uploading,
	Paused,
	Completed,
	Error
}
