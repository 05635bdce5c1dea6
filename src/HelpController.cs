/*
 * Pages through a fixed array of help panels with previous, next and section buttons, and can open
 * a live tank demo over the current page. Every page change first hides all pages and the demo
 * objects, then shows one page. It then sets the previous and next buttons from the index and
 * highlights the section button that covers that page. currentPage is kept between enables, so
 * reopening help returns to the last page shown.
 */
using UnityEngine;
using UnityEngine.UI;



public class HelpController : MonoBehaviour
{
    public GameObject helpArea;
    public GameObject[] helpPages;
    public GameObject[] selectButtons;
    public GameObject previousButton;
    public GameObject nextButton;
    public GameObject subCamera;
    public GameObject demoArea;
    public GameObject playGround;
    public GameObject demoTank;

    /// <summary>
    /// Index into helpPages. It is set to 0 only in Awake, so it survives the object being disabled
    /// and enabled.
    /// </summary>
    public int currentPage;

    void Awake()
    {
        currentPage = 0;
    }


    void OnEnable()
    {
        HideAll();
        if (currentPage == 0)
        {
            previousButton.SetActive(false);
        }
        else
        {
            previousButton.SetActive(true);
        }
        if (currentPage == helpPages.Length - 1)
        {
            nextButton.SetActive(false);
        }
        else
        {
            nextButton.SetActive(true);
        }
        DisplayNavigation(false);
        helpPages[currentPage].SetActive(true);
    }


    public void ClickPreviousButton()
    {
        // A guarded step: on the first page nothing changes except hiding the previous button and
        // refreshing the highlight.
        if (currentPage > 0)
        {
            HideAll();
            currentPage--;
            helpPages[currentPage].SetActive(true);
            nextButton.SetActive(true);
        }
        if (currentPage == 0)
        {
            previousButton.SetActive(false);
        }
        DisplayNavigation(false);
    }


    public void ClickNextButton()
    {
        if (currentPage < helpPages.Length - 1)
        {
            HideAll();
            currentPage++;
            helpPages[currentPage].SetActive(true);
            previousButton.SetActive(true);
        }
        if (currentPage == helpPages.Length - 1)
        {
            nextButton.SetActive(false);
        }
        DisplayNavigation(false);
    }


    public void ClickDemoButton()
    {
        subCamera.SetActive(true);
        demoArea.SetActive(true);
        playGround.SetActive(true);

        demoTank.transform.localPosition = Vector3.zero;
        // Puts the demo tank back on its start tile, both in the scene and in its grid coordinate
        // [0,0], so the 4 by 4 bounds in Accelerate start from a known cell.
        demoTank.GetComponent<DemoTank>().currentPosition = new int[2] { 0, 0 };

        // Clears all section highlights while the demo is shown.
        DisplayNavigation(true);
    }


    public void MoveToPage(int page)
    {
        currentPage = page;
        HideAll();
        if (currentPage == 0)
        {
            previousButton.SetActive(false);
        }
        else
        {
            previousButton.SetActive(true);
        }
        if (currentPage == helpPages.Length - 1)
        {
            nextButton.SetActive(false);
        }
        else
        {
            nextButton.SetActive(true);
        }
        helpPages[currentPage].SetActive(true);
        DisplayNavigation(false);
    }


    public void DisplayNavigation(bool isDemo)
    {
        for (int i = 0; i < selectButtons.Length; i++)
        {
            selectButtons[i].GetComponent<Image>().color = Color.white;
        }
        // Pages map to five section buttons: page 0; pages 1 to 2; pages 3 to 7; pages 8 to 9; and
        // every later page to the last button. Example: page 5 highlights button 2.
        if (!isDemo)
        {
            if (currentPage == 0)
            {
                selectButtons[0].GetComponent<Image>().color = Color.cyan;
            }
            else if (1 <= currentPage && currentPage <= 2)
            {
                selectButtons[1].GetComponent<Image>().color = Color.cyan;
            }
            else if (3 <= currentPage && currentPage <= 7)
            {
                selectButtons[2].GetComponent<Image>().color = Color.cyan;
            }
            else if (8 <= currentPage && currentPage <= 9)
            {
                selectButtons[3].GetComponent<Image>().color = Color.cyan;
            }
            else
            {
                selectButtons[4].GetComponent<Image>().color = Color.cyan;
            }
        }
    }


    public void HideAll()
    {
        for (int i = 0; i < helpPages.Length; i++)
        {
            helpPages[i].SetActive(false);
        }
        // Hiding the demo objects here means any page change also closes the demo.
        subCamera.SetActive(false);
        demoArea.SetActive(false);
        playGround.SetActive(false);
    }
}
