/*
 * Drives a single tank on a 4 by 4 grid from short text commands typed into an input field,
 * animating each command over fixed steps. ClickSubmitButton locks the input and passes the text
 * to HandleReceivedData, which parses it and calls Pivot, Accelerate, Fire, Decode or Stay. These
 * only set targets and the action field, and FixedUpdate then moves the tank or missile toward
 * those targets. A pivot can carry one queued follow-up command that FixedUpdate runs once the
 * turn ends. Input stays locked until ReEnable runs, either at once on a rejected command or when
 * FixedUpdate completes the action.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Net.Sockets;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class DemoTank : MonoBehaviour
{
    public GameObject missilePrefab;
    public GameObject smartMissilePrefab;
    public GameObject blastPrefab;
    public InputField commandInput;
    public GameObject submitButton;

    private readonly string UNIQUE_NAME = "TANK";
    /// <summary>
    /// Grid cell as [row, col]. Row maps to world x and col to world z, and both must stay in 0..3
    /// for Accelerate to move.
    /// </summary>
    public int[] currentPosition = new int[2] { 0, 0 }; // [row, col]
    /// <summary>
    /// Facing in degrees, only 0, 90, 180 or 270 after Pivot; GetFrontPosition reads it to find the
    /// cell ahead. It starts at 90, which faces toward increasing row.
    /// </summary>
    private int heading = 90;
    private ACTION action;
    private Vector3 startPosition;
    private Vector3 endPosition;
    private Quaternion startRotation;
    private Quaternion endRotation;
    /// <summary>
    /// Remaining angular offset from the target heading during a pivot, stepped toward zero by 2
    /// degrees per fixed step; rotatingTarget is the heading it closes on.
    /// </summary>
    private int rotating;
    private int rotatingTarget;
    /// <summary>
    /// Follow-up command and its argument, queued by Pivot and run by FixedUpdate after the turn;
    /// empty means nothing is queued.
    /// </summary>
    private string leftCommand = string.Empty;
    private string leftArgunemt = string.Empty;
    /// <summary>
    /// Missile currently in flight; FixedUpdate moves it and destroys it on arrival.
    /// </summary>
    private GameObject missile;

    private void OnEnable()
    {
        // In help mode, enabling the demo tank unlocks the command field, so it is usable each
        // time the demo is shown.
        if (GameManager.manager.GetMode() == MODE.HELP)
        {
            ReEnable();
        }
    }


    void FixedUpdate()
    {
        if (action == ACTION.ACCEL)
        {
            // In FixedUpdate, Time.deltaTime gives the fixed step, so the tank moves 1 unit per
            // second. MoveTowards returns the exact target once it is within reach, which lets the
            // equality check below succeed.
            transform.position = Vector3.MoveTowards(transform.position, endPosition, 1f * Time.deltaTime);
            if (transform.position == endPosition)
            {
                action = ACTION.STAY;
                ReEnable();
            }
        }
        else
        {
            if (action == ACTION.PIVOT)
            {
                if (rotating != 0)
                {
                    // Example: turning from 90 to 0 gives rotating 90, so the frames show 90, 88,
                    // 86 and so on. Every pivot offset is a multiple of 90 and therefore even, so
                    // steps of 2 reach exactly zero.
                    transform.rotation = Quaternion.Euler(0, rotatingTarget + rotating, 0);
                    if (rotating > 0)
                    {
                        rotating -= 2;
                    }
                    else
                    {
                        rotating += 2;
                    }
                }
                else
                {
                    // Snap to the exact end rotation, then either finish or run the queued
                    // command, which sets a new action and so ends the pivot.
                    transform.rotation = endRotation;
                    if (leftCommand.Equals(string.Empty))
                    {
                        action = ACTION.STAY;
                        ReEnable();
                        return;
                    }

                    if (leftCommand.Equals("A"))
                    {
                        Accelerate();
                    }
                    else if (leftCommand.Equals("F"))
                    {
                        Fire(leftArgunemt);
                    }
                    else if (leftCommand.Equals("G"))
                    {
                        Decode(leftArgunemt);
                    }
                    else if (leftCommand.Equals("S"))
                    {
                        Stay();
                    }
                    // Clearing the queue matters: an unknown queued command leaves action as
                    // PIVOT, and the next fixed step then takes the empty-queue branch and unlocks
                    // input.
                    leftCommand = string.Empty;
                    leftArgunemt = string.Empty;
                }
            }
            else
            {
                if (action == ACTION.FIRE)
                {
                    // The missile flies at 2 units per second toward the cell ahead; Fire has
                    // already placed the blast there.
                    missile.transform.position = Vector3.MoveTowards(missile.transform.position, endPosition, 2f * Time.deltaTime);
                    if (missile.transform.position == endPosition)
                    {
                        action = ACTION.STAY;
                        ReEnable();
                        Destroy(missile);
                    }
                }
                else
                {
                    // Decode and Stay have no animation, so they end on the next fixed step.
                    if (action == ACTION.DECODE)
                    {
                        action = ACTION.STAY;
                        ReEnable();
                    }
                    else
                    {
                        if (action == ACTION.HOLD)
                        {
                            action = ACTION.STAY;
                            ReEnable();
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Returns the cell one step ahead without bounds checks. Example: at [1,2] with heading 0 the
    /// result is [1,3]; with heading 270 it is [0,2].
    /// </summary>
    public int[] GetFrontPosition()
    {
        int row = 0;
        int col = 0;

        if (heading == 0)
        {
            col = 1;
        }
        else if (heading == 90)
        {
            row = 1;
        }
        else if (heading == 180)
        {
            col = -1;
        }
        else if (heading == 270)
        {
            row = -1;
        }
        return new int[] { currentPosition[0] + row, currentPosition[1] + col };
    }


    public void Accelerate()
    {
        int[] newPosition = GetFrontPosition();
        Debug.Log(string.Format("newPosition: {0}, {1}", newPosition[0], newPosition[1]));
        // Only moves inside the 4 by 4 grid. A move off the edge is dropped, and input is unlocked
        // at once.
        if (0 <= newPosition[0] && newPosition[0] < 4 && 0 <= newPosition[1] && newPosition[1] < 4)
        {
            startPosition = new Vector3(currentPosition[0], 0, currentPosition[1]);
            // The grid position changes now, before the animation finishes, so later commands see
            // the new cell.
            currentPosition = newPosition;
            endPosition = new Vector3(newPosition[0], 0, newPosition[1]);
            action = ACTION.ACCEL;
        }
        else
        {
            ReEnable();
        }
    }


    /// <summary>
    /// afterCommand and afterArgument are stored for FixedUpdate to run once the turn completes.
    /// </summary>
    public void Pivot(string direction, string afterCommand, string afterArgument)
    {
        leftCommand = afterCommand;
        leftArgunemt = afterArgument;

        startRotation = Quaternion.Euler(0, heading, 0);
        int newHeading = heading;
        // An unknown direction keeps the current heading, giving a zero turn that finishes on the
        // next fixed step.
        if (direction.Equals("U"))
        {
            newHeading = 0;
        }
        else if (direction.Equals("R"))
        {
            newHeading = 90;
        }
        else if (direction.Equals("D"))
        {
            newHeading = 180;
        }
        else if (direction.Equals("L"))
        {
            newHeading = 270;
        }

        if (newHeading < 0)
        {
            newHeading += 360;
        }
        else if (newHeading >= 360)
        {
            newHeading -= 360;
        }

        // The signed offset is wrapped into -180..180 so the turn takes the short way. Example:
        // heading 0 to 270 gives -270, which wraps to 90, a 90 degree turn.
        rotating = heading - newHeading;
        if (rotating > 180)
        {
            rotating -= 360;
        }
        else if (rotating < -180)
        {
            rotating += 360;
        }
        heading = newHeading;
        endRotation = Quaternion.Euler(0, heading, 0);
        rotatingTarget = heading;
        action = ACTION.PIVOT;
    }


    public void Fire(string useMissile)
    {
        int[] targetCoord = GetFrontPosition();

        // "S" picks the smart missile prefab; any other argument, including empty, fires the plain
        // one. Both start on the tank's cell and aim at the cell ahead.
        if (useMissile.Equals("S"))
        {
            missile = Instantiate(smartMissilePrefab);
            missile.transform.position = new Vector3(currentPosition[0], 0, currentPosition[1]);
            missile.SetActive(true);

            startPosition = missile.transform.position;
            endPosition = new Vector3(targetCoord[0], 0, targetCoord[1]);
        }
        else
        {
            missile = Instantiate(missilePrefab);
            missile.transform.position = new Vector3(currentPosition[0], 0, currentPosition[1]);
            missile.SetActive(true);

            startPosition = missile.transform.position;
            endPosition = new Vector3(targetCoord[0], 0, targetCoord[1]);
        }

        // The blast appears at the target right away, while the missile is still in flight.
        GameObject blast = Instantiate(blastPrefab);
        blast.transform.position = endPosition;
        blast.SetActive(true);
        action = ACTION.FIRE;
    }


    public void Decode(string decodedText)
    {
        action = ACTION.DECODE;
    }


    public void Stay()
    {
        action = ACTION.HOLD;
    }


    /// <summary>
    /// Parses the input as space-separated tokens: a command, an argument, and for pivots a
    /// follow-up argument.
    /// </summary>
    public void HandleReceivedData(string dataString)
    {
        Debug.Log("receiver got " + dataString);
        if (dataString.Length > 0)
        {
            // Text with no space uses only its first character as the command. Example: "A" and
            // "AB" both become Accelerate, while "R F S" turns right and then fires a smart
            // missile.
            string[] commands = (dataString.Length > 1) ? dataString.Split(' ') : null;
            if (dataString == null || commands == null || dataString.Equals(string.Empty))
            {
                commands = new string[] { "NONE" };
            }

            string command = (commands.Length > 1) ? commands[0] : dataString[0].ToString();
            string argument = (commands.Length > 1) ? commands[1] : string.Empty;
            string afterCommand = (commands.Length > 2) ? commands[2] : string.Empty;

            if (command.Equals("U") || command.Equals("D") || command.Equals("L") || command.Equals("R"))
            {
                // For a direction, the second token becomes the queued command and the third token
                // becomes its argument.
                Pivot(command, argument, afterCommand);
            }
            else if (command.Equals("A"))
            {
                Accelerate();
            }
            else if (command.Equals("F"))
            {
                Fire(argument);
            }
            else if (command.Equals("G") && argument.Length > 0)
            {
                Decode(argument);
            }
            else if (command.Equals("S"))
            {
                Stay();
            }
            else
            {
                ReEnable();
            }
        }
        else
        {
            ReEnable();
        }
    }


    /// <summary>
    /// Locks the field and button before dispatching so no second command starts while one is
    /// animating; empty text does nothing.
    /// </summary>
    public void ClickSubmitButton()
    {
        string userCommand = commandInput.text;
        Debug.Log("userCommand: " + userCommand);
        if (userCommand.Length > 0)
        {
            commandInput.interactable = false;
            submitButton.GetComponent<Button>().interactable = false;

            HandleReceivedData(userCommand);
        }
    }


    /// <summary>
    /// Clears the field and unlocks input; it runs when a command is rejected or when an action
    /// finishes.
    /// </summary>
    public void ReEnable()
    {
        commandInput.text = string.Empty;
        commandInput.interactable = true;
        submitButton.GetComponent<Button>().interactable = true;
    }
}
