/*
 * Fetches, pages and displays a suite's leaderboard from an HTTP server, and submits scores to it.
 * Start builds a fixed pool of SCORE_LINECOUNT rows (rank, name and score labels) plus a loading
 * label, all hidden. OpenHighScoreWindow chains coroutines: CountRows gets the total entry count,
 * GrabRank gets the player's rank and picks a page offset around it, and GetTopScores fetches that
 * page and fills the rows; GrabRank also posts an analytics record. ReloadScores skips counting
 * and ranking and refetches the page at the current offset. Update blinks the row holding the
 * player's rank, using the shared rank, offset and currentlyDisplaying fields.
 */
using UnityEngine;
using System.Collections;
using System;

public class HSController : MonoBehaviour {

    private GameMaster gameMaster;
    /// <summary>
    /// Size of the row pool, and also the page size GrabRank assumes when clamping offset against
    /// rowCount.
    /// </summary>
    public const int SCORE_LINECOUNT = 10;
    public GameObject BaseGUIText;
    /// <summary>
    /// Player's 1-based position returned by the rank request; reset to 0 when the request fails or
    /// its text does not parse, which leaves no row highlighted.
    /// </summary>
    public int rank;
    private float highscore;
    private GameObject LoadingText;
    private GameObject[] ScoreText;
    private GameObject[] RankText;
    private GameObject[] NameText;
    /// <summary>
    /// Zero-based index of the first entry on the visible page; row i shows rank i + 1 + offset.
    /// </summary>
    public int offset;
    /// <summary>
    /// Total entries for the suite from CountRows, or 0 if the count text did not parse.
    /// </summary>
    public int rowCount;
    private float colorTimer;
    /// <summary>
    /// True once a page has been drawn; while true, connection errors do not replace the shown page
    /// with the error text. Only CloseRecords clears it.
    /// </summary>
    private bool currentlyDisplaying;

    public bool windowOpen;
    public bool cantReachServer;

    private string secretKey = "YOUR_SECRET_KEY"; // Edit this value and make sure it's the same as the one stored on the server
    private string addScoreURL = "http://scores.example/addscore.php";
    private string highscoreURL = "http://scores.example/display.php";
    private string rankURL = "http://scores.example/grabrank.php";
    private string countURL = "http://scores.example/countrows.php";
    private string addLevelAnalyticsURL = "http://scores.example/addlevelanalytics.php";

    void Start() {
        gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
        // Set on the template before any Instantiate call, so every cloned label inherits the
        // width-scaled size.
        BaseGUIText.guiText.fontSize = Screen.width / 20;

        // GUIText positions are viewport fractions (0..1), so this centres the loading label at
        // 65% of the screen height.
        LoadingText = Instantiate(BaseGUIText, new Vector2(0.5f, 0.65f), Quaternion.identity) as GameObject;
        LoadingText.guiText.anchor = TextAnchor.MiddleCenter;
        LoadingText.guiText.alignment = TextAlignment.Center;
        LoadingText.guiText.color = gameMaster.gameColor_Green;
        LoadingText.guiText.text = "LOADING...";
        LoadingText.guiText.enabled = false;
        LoadingText.transform.parent = transform;
        LoadingText.guiText.name = "LoadingText";

        ScoreText = new GameObject[SCORE_LINECOUNT];
        NameText = new GameObject[SCORE_LINECOUNT];
        RankText = new GameObject[SCORE_LINECOUNT];

        Vector2 pos_Rank, pos_Scores, pos_Names;
        float featureH, popupH;
        // Two vertical layouts chosen by camera size. With 22, row 0 sits at y 0.895 and row 9 at
        // 0.895 - 9 * 0.052 = 0.427; otherwise row 9 is at 0.86 - 9 * 0.0482 ≈ 0.426.
        if (gameMaster.orthoCameraSize == 22) {
            featureH = 0.895f;
            popupH = 0.052f;
        }
        else {
            featureH = 0.86f;
            popupH = 0.0482f;
        }
        pos_Rank = new Vector2(0.14f, featureH);
        pos_Scores = new Vector2(0.86f, featureH);
        pos_Names = new Vector2(0.32f, featureH);

        // Each row gets three hidden labels parented to this object: rank left-anchored at x 0.14,
        // name at x 0.32 and score right-anchored at x 0.86, so the columns line up whatever the
        // text width.
        for (int i = 0; i < SCORE_LINECOUNT; i++) {

            ScoreText[i] = Instantiate(BaseGUIText, pos_Scores, Quaternion.identity) as GameObject;
            ScoreText[i].guiText.anchor = TextAnchor.MiddleRight;
            ScoreText[i].guiText.enabled = false;
            ScoreText[i].transform.parent = transform;
            ScoreText[i].guiText.name = "ScoreText-" + i;

            NameText[i] = Instantiate(BaseGUIText, pos_Names, Quaternion.identity) as GameObject;
            NameText[i].guiText.enabled = false;
            NameText[i].transform.parent = transform;
            NameText[i].guiText.name = "NameText-" + i;

            RankText[i] = Instantiate(BaseGUIText, pos_Rank, Quaternion.identity) as GameObject;
            RankText[i].guiText.anchor = TextAnchor.MiddleLeft;
            RankText[i].guiText.enabled = false;
            RankText[i].transform.parent = transform;
            RankText[i].guiText.name = "RankText-" + i;

            ScoreText[i].guiText.color = gameMaster.gameColor_Green;
            NameText[i].guiText.color = gameMaster.gameColor_Green;
            RankText[i].guiText.color = gameMaster.gameColor_Green;

            // Steps all three column positions down one row height after each row is created.
            pos_Rank -= new Vector2(0, popupH);
            pos_Scores -= new Vector2(0, popupH);
            pos_Names -= new Vector2(0f, popupH);

        }
    }

    /// <summary>
    /// Posts without waiting for a result; a failure is only printed.
    /// </summary>
    public void AddUserScore(string name, float time, string suite) {
        StartCoroutine(PostScores(name, time, suite));
    }

    /// <summary>
    /// Known display names are mapped to server suite keys; any other string is sent unchanged. The
    /// name is later used only for the rank lookup.
    /// </summary>
    public void OpenHighScoreWindow(string name, string suite) {
        windowOpen = true;
        switch (suite) {
            case "SUITE A":
                suite = "suite_a";
                break;
            case "SUITE B":
                suite = "suite_b";
                break;
            case "SUITE C":
                suite = "suite_c";
                break;
            case "SUITE D":
                suite = "suite_d";
                break;
            case "SUITE E":
                suite = "suite_e";
                break;
            case "SUITE F":
                suite = "suite_f";
                break;
            case "SUITE G":
                suite = "suite_g";
                break;
            case "SUITE H":
                suite = "suite_h";
                break;
            case "SUITE I":
                suite = "suite_i";
                break;
            case "SUITE J":
                suite = "suite_j";
                break;
            case "GRAND TOUR":
                suite = "grandtour";
                break;
            case "LES BATARDS":
                suite = "suite_lb";
                break;
        }
        StartCoroutine(CountRows(name, suite));
    }

    /// <summary>
    /// Waits one second, then sends the player name, device model and a label built from the suite.
    /// The completed, deaths and timeused values are concatenated from null, so they go out as
    /// empty parameters. The hash is Utility.Md5Sum over the player name followed by secretKey.
    /// </summary>
    IEnumerator PostRecordAnalytics(string suite) {
        string hash = Utility.Md5Sum(gameMaster.playerName + secretKey);
        string levelString = "Got recs for " + suite;

        yield return new WaitForSeconds(1);
        string post_url = addLevelAnalyticsURL + "?name=" + WWW.EscapeURL(gameMaster.playerName) +
            "&devicemodel=" + WWW.EscapeURL(SystemInfo.deviceModel) + "&levelname=" + 
            WWW.EscapeURL(levelString) + "&completed=" + null+ "&deaths=" + null + 
            "&timeused=" + null + "&hash=" + hash;

        // Post the URL to the site and create a download object to get the result.
        WWW hs_post = new WWW(post_url);
        yield return hs_post; // Wait until the download is done
        if (hs_post.error != null) {
            print("There was an error posting analytics " + hs_post.error);
        }
    }

    /// <summary>
    /// Clearing windowOpen also makes a GetTopScores request that is still in flight discard its
    /// result instead of drawing rows.
    /// </summary>
    public void CloseRecords() {
        LoadingText.guiText.enabled = false;
        for (int i = 0; i < SCORE_LINECOUNT; i++) {
            ScoreText[i].guiText.enabled = false;
            NameText[i].guiText.enabled = false;
            RankText[i].guiText.enabled = false;
        }
        currentlyDisplaying = false;
        windowOpen = false;
    }

    /// <summary>
    /// Refetches one page at the current offset. Callers change offset before calling; a negative
    /// offset is clamped to 0 here, but there is no upper clamp, and neither rowCount nor rank is
    /// refreshed.
    /// </summary>
    public void ReloadScores(string name, string suite) {

        LoadingText.guiText.color = gameMaster.gameColor_Green;
        LoadingText.guiText.enabled = true;
        LoadingText.guiText.text = "LOADING...";
        windowOpen = true;

        switch (suite) {
            case "SUITE A":
                suite = "suite_a";
                break;
            case "SUITE B":
                suite = "suite_b";
                break;
            case "SUITE C":
                suite = "suite_c";
                break;
            case "SUITE D":
                suite = "suite_d";
                break;
            case "SUITE E":
                suite = "suite_e";
                break;
            case "SUITE F":
                suite = "suite_f";
                break;
            case "SUITE G":
                suite = "suite_g";
                break;
            case "SUITE H":
                suite = "suite_h";
                break;
            case "SUITE I":
                suite = "suite_i";
                break;
            case "SUITE J":
                suite = "suite_j";
                break;
            case "GRAND TOUR":
                suite = "grandtour";
                break;
            case "LES BATARDS":
                suite = "suite_lb";
                break;
        }

        if (offset < 0) {
            offset = 0;
        }

        // The suite mapping above matches OpenHighScoreWindow's, so both paths query the same
        // server key.
        StartCoroutine(GetTopScores(offset, suite));
    }

    /// <summary>
    /// Polls the request once per frame and gives up after 5 seconds of Time.time, disposing the
    /// request so the failure branch below runs.
    /// </summary>
    IEnumerator GrabRank(string name, string suite) {

        float timeOut = Time.time + 5;
        bool connected = true;

        WWW RankGrabAttempt = new WWW(rankURL + "?name=" + WWW.EscapeURL(name) + "&suite=" + WWW.EscapeURL(suite));

        while (!RankGrabAttempt.isDone && connected) {
            yield return null;
            if (Time.time > timeOut) {
                connected = false;
                print("timed out");
                RankGrabAttempt.Dispose();
                break;
            }
        }

        rank = 0;
        if (!connected || RankGrabAttempt.error != null) {
            if (!currentlyDisplaying) {
                LoadingText.guiText.text = "CAN'T REACH SERVER.\nCHECK YOUR CONNECTION?";
                cantReachServer = true;
            }
        }
        else {
            try {
                rank = int.Parse(RankGrabAttempt.text);
            }
            catch {
                rank = 0;
            }
            // Puts the player on the fifth row. For example, rank 23 with rowCount 100 gives
            // offset 18, showing ranks 19 to 28. Rank 98 gives 93, but 100 - 93 < 10, so it
            // becomes 90 and shows 91 to 100. Rank 3 gives -2, and a rowCount below 10 forces 0.
            offset = rank - 5;

            if (rowCount - offset < SCORE_LINECOUNT) {
                offset = rowCount - SCORE_LINECOUNT;
            }
            if (offset < 0 || rowCount < SCORE_LINECOUNT) {
                offset = 0;
            }
            StartCoroutine(GetTopScores(offset, suite));
        }

        // Runs on both the success and failure paths.
        StartCoroutine(PostRecordAnalytics(suite));
    }

    /// <summary>
    /// First link of the chain: resets the error flag and shows LOADING. On timeout or error the
    /// chain stops here. A count that does not parse becomes 0, which later forces offset to 0.
    /// </summary>
    IEnumerator CountRows(string name, string suite) {
        cantReachServer = false;
        LoadingText.guiText.color = gameMaster.gameColor_Green;
        LoadingText.guiText.enabled = true;
        LoadingText.guiText.text = "LOADING...";
        float timeOut = Time.time + 5;
        bool connected = true;
        WWW CountRowsAttempt = new WWW(countURL + "?&suite=" + WWW.EscapeURL(suite));

        while (!CountRowsAttempt.isDone && connected) {
            yield return null;
            if (Time.time > timeOut) {
                connected = false;
                print("timed out");
                CountRowsAttempt.Dispose();
                break;
            }
        }

        if (!connected || CountRowsAttempt.error != null) {
            if (!currentlyDisplaying) {
                LoadingText.guiText.text = "CAN'T REACH SERVER.\nCHECK YOUR CONNECTION?";
                cantReachServer = true;
            }
        }
        else {
            try {
                rowCount = int.Parse(CountRowsAttempt.text);
            }
            catch {
                rowCount = 0;
            }
            StartCoroutine(GrabRank(name, suite));
        }
    }
    
    /// <summary>
    /// The invariant culture keeps the decimal point as '.' in every locale. The hash is computed
    /// over the exact scoreString that is sent, with the name before URL escaping.
    /// </summary>
    IEnumerator PostScores(string name, float score, string suite) {
        string scoreString = score.ToString(System.Globalization.CultureInfo.InvariantCulture);
        string hash = Utility.Md5Sum(name + scoreString + suite + secretKey);
        string post_url = addScoreURL + "?name=" + WWW.EscapeURL(name) + "&score=" + scoreString + "&suite=" + WWW.EscapeURL(suite) + "&hash=" + hash;
        WWW hs_post = new WWW(post_url);
        // Unlike the other requests, this one has no timeout and waits until the request finishes.
        yield return hs_post; // Wait until the download is done
        if (hs_post.error != null) {
            print("There was an error posting the high score: " + hs_post.error);
        }
    }

    /// <summary>
    /// The offset parameter shadows the field; the rank labels below use this passed value.
    /// </summary>
    IEnumerator GetTopScores(int offset, string suite) {
        
        string scoreURL = highscoreURL + "?&suite=" + WWW.EscapeURL(suite) + "&offset=" + offset;
        LoadingText.guiText.text = "LOADING...";

        float timeOut = Time.time + 5;
        bool connected = true;
        WWW GetScoresAttempt = new WWW(scoreURL);

        while (!GetScoresAttempt.isDone && connected) {
            yield return null;
            if (Time.time > timeOut) {
                connected = false;
                print("timed out");
                GetScoresAttempt.Dispose();
                break;
            }
        }

        if (!connected || GetScoresAttempt.error != null) {
            print("can't get scores");
            if (!currentlyDisplaying) {
                LoadingText.guiText.enabled = true;
                LoadingText.guiText.text = "CAN'T REACH SERVER.\nCHECK YOUR CONNECTION?";
            }
        }
        else {
            // The loading label is hidden even when the window has already been closed.
            LoadingText.guiText.enabled = false;
            if (windowOpen) { // prevents errors if user closes the scoreboard while loading scores
                currentlyDisplaying = true;
                // Expects alternating name and score tokens separated by newlines or tabs. For
                // example, "ann\t75.5\nbob\t80\n" splits to [ann, 75.5, bob, 80], giving Names
                // [ann, bob] and Scores [75.5, 80].
                string[] textlist = GetScoresAttempt.text.Split(new string[] { "\n", "\t" }, System.StringSplitOptions.RemoveEmptyEntries);

                string[] Names = new string[Mathf.FloorToInt(textlist.Length / 2)];
                string[] Scores = new string[Names.Length];

                for (int i = 0; i < textlist.Length; i++) {
                    if (i % 2 == 0) {
                        Names[Mathf.FloorToInt(i / 2)] = textlist[i];
                    }
                    else {
                        Scores[Mathf.FloorToInt(i / 2)] = textlist[i];
                    }
                }

                // Rows past the number of entries returned are hidden, so a short last page shows
                // no stale rows.
                for (int i = 0; i < SCORE_LINECOUNT; i++) {
                    if (i < Names.Length) {
                        // Scores are seconds shown as mm:ss.ss. For example, 75.5 gives minutes 1
                        // and seconds 15.5, displayed as "01:15.50".
                        float timeToConvert = float.Parse(Scores[i], System.Globalization.CultureInfo.InvariantCulture);
				        int minutes = Mathf.FloorToInt(timeToConvert / 60F);
				        float seconds = timeToConvert - minutes * 60;

				        ScoreText[i].guiText.text = string.Format("{0:00}:{1:00.00}", minutes, seconds);

                        ScoreText[i].guiText.enabled = true;
                        ScoreText[i].guiText.color = gameMaster.gameColor_Green;
                        NameText[i].guiText.text = Names[i];
                        NameText[i].guiText.enabled = true;
                        NameText[i].guiText.color = gameMaster.gameColor_Green;
                        RankText[i].guiText.text = "" + (i + 1 + offset);
                        RankText[i].guiText.enabled = true;
                        RankText[i].guiText.color = gameMaster.gameColor_Green;
                    }
                    else {
                        ScoreText[i].guiText.enabled = false;
                        NameText[i].guiText.enabled = false;
                        RankText[i].guiText.enabled = false;
                    }
                }            
            }
        }
    }

    /// <summary>
    /// Blinks the player's row: colorTimer cycles over 0.4 s, white for the first 0.2 s and green
    /// for the rest. The row index is rank - offset - 1, so rank 23 with offset 18 is row 4. Only
    /// indexes 0..9 on a drawn page are touched.
    /// </summary>
    private void Update() {

        int colorAdjustedRank = rank - offset - 1;

        colorTimer += Time.deltaTime;
        if (colorTimer > 0.4) {
            colorTimer = 0;
        }

        if (currentlyDisplaying && colorAdjustedRank < SCORE_LINECOUNT && colorAdjustedRank >= 0) {
            if (colorTimer < 0.2f) {
                ScoreText[colorAdjustedRank].gameObject.guiText.color = Color.white;
                RankText[colorAdjustedRank].gameObject.guiText.color = Color.white;
                NameText[colorAdjustedRank].gameObject.guiText.color = Color.white;
            }
            else {
                ScoreText[colorAdjustedRank].gameObject.guiText.color = gameMaster.gameColor_Green;
                RankText[colorAdjustedRank].gameObject.guiText.color = gameMaster.gameColor_Green;
                NameText[colorAdjustedRank].gameObject.guiText.color = gameMaster.gameColor_Green;
            }
        }
    }
}
