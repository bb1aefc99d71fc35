/*
 * A help marker spawned by HelpBoxUIManager, which copies in its text key, position and shape.
 * Start caches the manager's size settings and the text panel's starting width. When pressed, the
 * marker resizes the one shared text panel for its shape, sets the panel's pivot, places it
 * relative to the marker's local height, fills it with localized text and shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpBoxItem : MonoBehaviour
{
    /// <summary>
    /// Hidden in the Inspector because HelpBoxUIManager fills these three fields in code when it
    /// spawns the marker.
    /// </summary>
    [HideInInspector]
    public string textBoxContents = string.Empty;
    [HideInInspector]
    public HelpBoxTextBoxSimplePosition helpBoxTextPos;
    [HideInInspector]
    public HelpBoxTextBoxShape helpBoxTextShape;

    /// <summary>
    /// textBoxWide is the panel's width at Start; wide shapes use it.
    /// </summary>
    private float textBoxWide;
    private float textBoxTall;
    private float textBox1LineHeight;
    private float textBox1WordWidth;

    private Vector2 pivotBottomLeft = new Vector2(0f, 0f);
    private Vector2 pivotMiddleLeft = new Vector2(0f, 0.5f);
    private Vector2 pivotTopLeft = new Vector2(0f, 1f);
    private Vector2 pivotBottomCenter = new Vector2(0.5f, 0f);
    private Vector2 pivotBottomRight = new Vector2(1f, 0f);
    private Vector2 pivotTopRight = new Vector2(1f, 1f);
    private Vector2 pivotMiddleCenter = new Vector2(0.5f, 0.5f);
    private Vector2 pivotMiddleRight = new Vector2(1f, 0.5f);
    private Vector2 pivotTopCenter = new Vector2(0.5f, 1f);

    /// <summary>
    /// Vertical gap between the marker's local height and the text panel's near edge for the Above
    /// and Below positions.
    /// </summary>
    private float positionOffset = 52f;

    public Button helpBoxButton;


    void Start()
    {
        // Copies the manager's sizes once, so later changes to those manager fields do not reach
        // markers that have already started.
        textBoxTall = Singleton<HelpBoxUIManager>.Instance.textBoxTall;
        textBox1LineHeight = Singleton<HelpBoxUIManager>.Instance.textBox1LineHeight;
        textBox1WordWidth = Singleton<HelpBoxUIManager>.Instance.textBox1WordWidth;
        textBoxWide = Singleton<HelpBoxUIManager>.Instance.helpBoxTextPanel.GetComponent<RectTransform>().sizeDelta.x;
    }

    public void HelpBoxButtonPressed()
    {
        RectTransform helpBoxTextPanelRect = Singleton<HelpBoxUIManager>.Instance.helpBoxTextPanel.GetComponent<RectTransform>();
        Text helpBoxTextComponent = Singleton<HelpBoxUIManager>.Instance.helpBoxText;

        //Adjust Text Box Shape
        switch (helpBoxTextShape)
        {
            // Tall shapes widen in word-width steps at a fixed height: with the defaults 60 and
            // 120, Tall2Word makes a 120 by 120 panel. A shape value not listed here keeps the
            // previous size.
            case HelpBoxTextBoxShape.Tall1Word:
                helpBoxTextPanelRect.sizeDelta = new Vector2(textBox1WordWidth, textBoxTall);
                break;
            case HelpBoxTextBoxShape.Tall2Word:
                helpBoxTextPanelRect.sizeDelta = new Vector2(textBox1WordWidth * 2f, textBoxTall);
                break;
            case HelpBoxTextBoxShape.Tall3Word:
                helpBoxTextPanelRect.sizeDelta = new Vector2(textBox1WordWidth * 3f, textBoxTall);
                break;
            case HelpBoxTextBoxShape.Wide1Line:
                // Wide shapes use the panel's width from Start and change its height, so a width
                // left by an earlier tall shape does not carry over.
                helpBoxTextPanelRect.sizeDelta = new Vector2(textBoxWide, textBox1LineHeight);
                break;
            case HelpBoxTextBoxShape.Wide2Line:
                // Wide shapes grow by line height: with the default 50, Wide3Line is 150 units
                // tall.
                helpBoxTextPanelRect.sizeDelta = new Vector2(textBoxWide, textBox1LineHeight * 2f);
                break;
            case HelpBoxTextBoxShape.Wide3Line:
                helpBoxTextPanelRect.sizeDelta = new Vector2(textBoxWide, textBox1LineHeight * 3f);
                break;
            case HelpBoxTextBoxShape.Wide4Line:
                helpBoxTextPanelRect.sizeDelta = new Vector2(textBoxWide, textBox1LineHeight * 4f);
                break;
        }

        //// Adjust Pivot and Position
        switch (helpBoxTextPos)
        {
            // The pivot fixes the edge nearest the marker: Above pins the bottom edge 52 units
            // over it, Below pins the top edge 52 units under it, so height changes grow away from
            // the marker. x is always 0, and a position value not listed here keeps the previous
            // placement.
            case HelpBoxTextBoxSimplePosition.Centered:
                helpBoxTextPanelRect.pivot = pivotMiddleCenter;
                helpBoxTextPanelRect.localPosition = new Vector3(0, base.transform.localPosition.y);
                break;
            case HelpBoxTextBoxSimplePosition.Above:
                helpBoxTextPanelRect.pivot = pivotBottomCenter;
                helpBoxTextPanelRect.localPosition = new Vector3(0, base.transform.localPosition.y + positionOffset);
                break;
            case HelpBoxTextBoxSimplePosition.Below:
                helpBoxTextPanelRect.pivot = pivotTopCenter;
                helpBoxTextPanelRect.localPosition = new Vector3(0, base.transform.localPosition.y - positionOffset);
                break;
        }

        // Adjust Text & Text Location
        helpBoxTextComponent.text = I2.Loc.ScriptLocalization.Get(textBoxContents, false);
        // Shown last, after size, position and text are set, so the panel appears in its final
        // state.
        Singleton<HelpBoxUIManager>.Instance.helpBoxTextPanel.SetActive(true);
    }
}
