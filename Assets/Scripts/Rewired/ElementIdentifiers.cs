/*
 * Lists gamepad elements by number. Values 0 to 25 are cast to int and passed to the Rewired
 * gamepad template's GetElement. Values 100 to 103 are not template elements: GetElementState
 * builds them from the left-stick axes.
 */
using UnityEngine;

public enum GamepadElements
{
	elementId_leftStickX = 0,
    elementId_leftStickY = 1,
    elementId_rightStickX = 2,
    elementId_rightStickY = 3,
    elementId_actionBottomRow1 = 4,
    elementId_actionBottomRow2 = 5,
    elementId_actionBottomRow3 = 6,
    elementId_actionTopRow1 = 7,
    elementId_actionTopRow2 = 8,
    elementId_actionTopRow3 = 9,
    elementId_leftBumper = 10,
    elementId_leftTrigger = 11,
    elementId_rightBumper = 12,
    elementId_rightTrigger = 13,
    elementId_back = 14,
    elementId_start = 15,
    elementId_guide = 16,
    elementId_leftStickButton = 17,
    elementId_rightStickButton = 18,
    elementId_dPadUp = 19,
    elementId_dPadRight = 20,
    elementId_dPadDown = 21,
    elementId_dPadLeft = 22,
    elementId_leftStick = 23,
    elementId_rightStick = 24,
    elementId_dPad = 25,
    
    // Custom Gamepad input

    elementId_leftStickLeft = 100,
    elementId_leftStickRight = 101,
    elementId_leftStickDown = 102,
    elementId_leftStickUp = 103,
   
    /// <summary>
    /// A value of -1 marks no element.
    /// </summary>
    None = -1
}
