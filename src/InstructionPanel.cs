/*
 * Shows an instruction panel as a looping flipbook. Twelve textures are loaded from Resources and
 * grouped into four panels by the inclusive index ranges in startFrame and endFrame. Update
 * advances one frame every 0.8 s and wraps within the current panel, while changePanel moves to a
 * neighbouring panel and sets which arrow buttons are visible.
 */
using UnityEngine;

public class InstructionPanel : MonoBehaviour {

    Texture[] panelTextures;
    public int currentPanel;
    int currentFrame;
    /// <summary>
    /// Per-panel inclusive texture ranges: for example, panel 1 plays textures 3, 4, 5 and 6.
    /// </summary>
    int[] startFrame;
    int[] endFrame;
    float animTimer;
    float animRate;
    public GameObject leftButton;
    public GameObject rightButton;

    // Use this for initialization
    void Start() {
        panelTextures = new Texture[12];
        panelTextures[0] = (Texture)Resources.Load("instruction panel A-1");
        panelTextures[1] = (Texture)Resources.Load("instruction panel A-2");
        panelTextures[2] = (Texture)Resources.Load("instruction panel A-3");
        panelTextures[3] = (Texture)Resources.Load("instruction panel B-1");
        panelTextures[4] = (Texture)Resources.Load("instruction panel B-2");
        panelTextures[5] = (Texture)Resources.Load("instruction panel B-3");
        panelTextures[6] = (Texture)Resources.Load("instruction panel B-4");
        panelTextures[7] = (Texture)Resources.Load("instruction panel C-1");
        panelTextures[8] = (Texture)Resources.Load("instruction panel C-2");
        panelTextures[9] = (Texture)Resources.Load("instruction panel D-1");
        panelTextures[10] = (Texture)Resources.Load("instruction panel D-2");
        panelTextures[11] = (Texture)Resources.Load("instruction panel D-3");

        animTimer = 0;
        animRate = 0.8f;

        startFrame = new int[4];
        endFrame = new int[4];

        startFrame[0] = 0;
        endFrame[0] = 2;
        startFrame[1] = 3;
        endFrame[1] = 6;
        startFrame[2] = 7;
        endFrame[2] = 8;
        startFrame[3] = 9;
        endFrame[3] = 11;
        // Only the left button is hidden here because the panel starts at 0.
        leftButton.SetActive(false);
    }

    /// <summary>
    /// Starts the new panel at its first texture and resets the timer, so that texture shows for a
    /// full interval. currentPanel indexes startFrame and must stay in 0..3; the button visibility
    /// set here offers only steps that remain in that range.
    /// </summary>
    public void changePanel(int direction) {
        currentPanel += direction;
        currentFrame = startFrame[currentPanel];
        renderer.material.mainTexture = panelTextures[currentFrame];
        animTimer = 0;
        if (currentPanel > 0) {
            leftButton.SetActive(true);
        }
        else {
            leftButton.SetActive(false);
        }
        rightButton.SetActive(currentPanel < startFrame.Length - 1);
    }

    // Update is called once per frame
    void Update() {
        animTimer += Time.deltaTime;
        if (animTimer > animRate) {
            // Subtracting the interval instead of zeroing keeps the leftover time, so the average
            // rate stays at one frame per 0.8 s.
            animTimer -= animRate;
            currentFrame++;
            // Wraps to the panel's first texture. In panel 2, for example, frame 8 is followed by
            // frame 7.
            if (currentFrame > endFrame[currentPanel]) {
                currentFrame = startFrame[currentPanel];
            }
            renderer.material.mainTexture = panelTextures[currentFrame];
        }

    }
}
