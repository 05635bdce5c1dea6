/*
 * A plain helper that applies a screen resolution as soon as it is constructed, 1280x720 windowed
 * by default or the given values.
 */
using UnityEngine;

public class ScreenController
{
    private const int DEFAULT_SCREEN_WIDTH = 1280;
    private const int DEFAULT_SCREEN_HEIGHT = 720;
    private const bool DEFAULT_FULLSCREEN = false;

    /// <summary>
    /// Set only by the constructors.
    /// </summary>
    int currentWidth, currentHeight;
    bool isFullscreen;

    /***************** properties *****************/

    public ScreenController()
    {
        currentWidth = DEFAULT_SCREEN_WIDTH;
        currentHeight = DEFAULT_SCREEN_HEIGHT;
        isFullscreen = DEFAULT_FULLSCREEN;

        ChangeResolution(currentWidth, currentHeight, isFullscreen);
    }


    public ScreenController(int width, int height, bool fullscreen)
    {
        currentWidth = width;
        currentHeight = height;
        isFullscreen = fullscreen;

        ChangeResolution(currentWidth, currentHeight, isFullscreen);
    }


    /// <summary>
    /// Does not update the stored fields, so the getters keep returning the values given at
    /// construction.
    /// </summary>
    public void ChangeResolution(int width, int height, bool isFullscreen)
    {
        Screen.SetResolution(width, height, isFullscreen);
    }


    public int GetCurrentWIdth()
    {
        return currentWidth;
    }


    public int GetCurrentHeight()
    {
        return currentHeight;
    }


    public bool GetIsFullscreen()
    {
        return isFullscreen;
    }
}
