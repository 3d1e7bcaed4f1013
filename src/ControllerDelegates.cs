/*
 * Declares the controller events and two callbacks; the command callback reports back through a
 * ref Boolean.
 */
using System;
using Common;

public enum ControllerEvent
{
	Start,
	Stop,
	Release,
}

public delegate void ControllerListener(Controller theComponent,ControllerEvent theEvent);
public delegate void ControllerCommand(Controller theComponent,ControllerEvent theEvent,ref Boolean theResult);
