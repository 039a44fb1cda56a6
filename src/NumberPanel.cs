/*
 * Builds a board of 75 cells labelled 1 to 75, with each cell's highlight sprite hidden. On tablet
 * or 16:10 mobile screens it then moves the grid and changes its row height. MarkBallSpawned later
 * reveals one cell, tints it by its band of fifteen numbers and briefly scales it up.
 */
using UnityEngine;

public class NumberPanel : MonoBehaviour
{
    public GameObject grid;
    public GameObject cellPrefab;
    public Color[] highlightColors;

    //UI2DSprite
    public UI2DSprite[] cellSprite;

    public float tabGridYPos;
    public int tabGridYScale;

    public float tenXSixteenGridYPos;
    public int tenXSixteenGridYScale;
    // Use this for initialization
    void Start()
    {
        cellSprite = new UI2DSprite[75];
        for (int i = 0; i < 75; i++)
        {
            GameObject tempCell = NGUITools.AddChild(grid, cellPrefab);
            tempCell.GetComponentInChildren<UILabel>().text = string.Empty + (i + 1);
            // The label is at depth 42, above the sprite at 41, so the number is drawn over its
            // highlight.
            tempCell.GetComponentInChildren<UILabel>().depth = 42;
            cellSprite[i] = tempCell.GetComponent<UI2DSprite>();
            cellSprite[i].depth = 41;
            cellSprite[i].enabled = false;
            tempCell.SetActive(true);
        }
        // The template is turned off once all clones exist, and enabling UIGrid then lays the
        // clones out.
        cellPrefab.SetActive(false);        
        grid.GetComponent<UIGrid>().enabled = true;        

        //tablet and ten by sixteen ratio
        if ((Game.currentPlantform == CurrentPlantform.Android || Game.currentPlantform == CurrentPlantform.Ios))
        {
            if (Game.isTablet(GameManager.instance.uiCamera))
            {
                grid.transform.localPosition = new Vector3(grid.transform.localPosition.x, tabGridYPos, 0);
                grid.GetComponent<UIGrid>().cellHeight = tabGridYScale;
                grid.GetComponent<UIGrid>().Reposition();
            }
            else if (GameManager.instance.uiCamera.aspect == (16f / 10f))
            {
                grid.transform.localPosition = new Vector3(grid.transform.localPosition.x, tenXSixteenGridYPos, 0);
                grid.GetComponent<UIGrid>().cellHeight = tenXSixteenGridYScale;
                grid.GetComponent<UIGrid>().Reposition();
            }
        }
    }
        
    /// <summary>
    /// The index is zero-based, so the cell labelled n is index n-1 and the valid range is 0 to 74.
    /// The cell scales to double size over 0.2 seconds, then back.
    /// </summary>
    public void MarkBallSpawned(int index)
    {
        cellSprite[index].color = GetColor(index);
        cellSprite[index].enabled = true;
        cellSprite[index].GetComponentInChildren<UILabel>().color = Color.white;

        var tween = TweenScale.Begin(cellSprite[index].gameObject, .2f, new Vector3(2, 2, 0));
        tween.SetOnFinished(()=> TweenScale.Begin(cellSprite[index].gameObject, .2f, Vector3.one));
    }

    Color GetColor(int index)
    {
        Color temp = Color.white;
        // Each band of fifteen indexes takes one of the first five highlightColors. For example,
        // index 37 falls in 30 to 44 and gets highlightColors[2], and any other index stays white.
        if (index < 15)
            temp = highlightColors[0];
        else if (index >= 15 && index < 30)
            temp = highlightColors[1];
        else if (index >= 30 && index < 45)
            temp = highlightColors[2];
        else if (index >= 45 && index < 60)
            temp = highlightColors[3];
        else if (index >= 60 && index < 75)
            temp = highlightColors[4];

        return temp;
    }
}
