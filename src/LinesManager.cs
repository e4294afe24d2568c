using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The slot machine's paylines: lines[0] is line 1 (middle row), lines[1] line 2 (top row),
/// lines[2] line 3 (bottom row). Shows the lines in play; after a win, the winning lines blink
/// with the win text until the animations are stopped.
/// </summary>
public class LinesManager : MonoBehaviour
{
    public List<GameObject> lines;
    public GameObject winText;

    const float WIN_BLINK_SPEED = 0.3f;   // seconds

    int linesShown;
    List<int> winLines = new List<int>();

    public void ShowLines(int count)
    {
        linesShown = count;

        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].SetActive(i < count);
        }
    }

    public void ShowLineWinAnimation(int line)
    {
        winLines.Add(line);
    }

    public void StartWinTextAndLinesAnimation()
    {
        winText.SetActive(true);

        StartCoroutine(WinLinesAnimation());
    }

    IEnumerator WinLinesAnimation()
    {
        bool shown = true;

        while (true)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].SetActive(winLines.Contains(i + 1) && shown);
            }
            shown = !shown;

            yield return new WaitForSeconds(WIN_BLINK_SPEED);
        }
    }

    public void StopLinesWinAnimations()
    {
        StopAllCoroutines();

        winLines.Clear();
        winText.SetActive(false);

        ShowLines(linesShown);
    }
}
