/*
 * Lays out and colors the puzzle board. SetupSize works out the screen-to-board scale and the
 * vertical margin, and through StretchBackground it also sets the board and cell sizes. Setup then
 * stretches the border sprites, places the number and markup transforms, and builds or recolors a
 * fixed 9x9 grid of tile sprites, using either alternating region colors or killer cage colors.
 * The static color fields hold the active scheme: Awake sets them to defaults and ChangeColorTheme
 * replaces them from the saved setting, and tile coloring reads them whenever it runs.
 * GetClickCellX and GetClickCellY turn click positions into fractional cell coordinates using the
 * values from SetupSize, and the completion-flash methods tween tiles to the highlight color and
 * back before OnFlashComplete sets each tile's final color.
 */
using UnityEngine;
using System;
using DG.Tweening;
using Norvitia;

/// <summary>
/// Class which handles all visual aspects of the board.
/// Handles sizes, colors and colorschemes of the board.
/// Handles colors and positioning of the actual board cells inside the puzzle game area, the separator borders,
/// the numbers and markups, and hightlight color transitions when completely finishing a row, column or region.
/// </summary>
public class HelperBoardStretch : MonoBehaviour 
{	
	#region Classwide properties

	/// <summary>
	/// Stretched to a square of OriginalScreenWidth by StretchBackground. Its width then becomes
	/// puzzlePixelSize, and its transK local Y anchors the tile, number and markup containers.
	/// </summary>
	public tk2dTiledSprite spriteBackground;
    public Transform transBottomButtons;

    public Transform transPuzzle;
    public Transform transBorders;
    public Transform transNumbers;
    public Transform transMarkups;

    /// <summary>
    /// Indexed by layout. 9x9 and Killer boards use 0-9 as horizontal lines and 10-19 as vertical
    /// lines, while 6x6 boards use 0-6 horizontal and 7-13 vertical, so the array needs at least 20
    /// entries.
    /// </summary>
    public tk2dTiledSprite[] spriteBorders;

    /// <summary>
    /// Parent of the tile grid in spriteKillerTiles; regular and Killer boards both draw their cell
    /// backgrounds as tiles under it.
    /// </summary>
    public Transform transKillerBackground;
    /// <summary>
    /// Cloned 81 times, once per cell, the first time either background setup runs.
    /// </summary>
    public Transform prefabKillerTile;    

    // displayed puzzle size
    public float puzzlePixelSize
    {
        get { return _puzzlePixelSize; }
    }
    /// <summary>
    /// Set only in StretchBackground, equal to the background sprite's width; it stays zero until
    /// SetupSize has run.
    /// </summary>
    private float _puzzlePixelSize;


    // displayed size of one cell in the puzzle
    public float cellPixelSize
    {
        get { return _cellSize; }
    }
    /// <summary>
    /// puzzlePixelSize divided by the puzzle width; for example a 320-unit board that is 9 cells
    /// wide gives about 35.56.
    /// </summary>
    private float _cellSize;    

    /// <summary>
    /// Seconds for each leg of a completion flash, so a row or region flash lasts 1.4 s in total;
    /// columns use 0.595 s for the first leg.
    /// </summary>
    private const float FlashFadeSpeed = 0.7f;

    // the color of a plain normal cell background, depends on colorscheme
	public static Color currentColorNormal1 = UnityEngine.Color.white;
    // the color of the one of the two alternating cell colors, depends on colorscheme
    public static Color currentColorNormal2 = UnityEngine.Color.white;

    /// <summary>
    /// Set to white in Awake and never changed by ChangeColorTheme.
    /// </summary>
    public static Color currentColorButtons = UnityEngine.Color.white;            
	#endregion
	
	#region Color Scheme Arsenal
    /// <summary>
    /// Each scheme has two alternating cell colors and a marker color, and ChangeColorTheme copies
    /// one set into the current* fields.
    /// </summary>
    private static Color _colorSchemeNormal1 = kTools.RGBA(184f, 119f, 81f, 255f);
    private static Color _colorSchemeNormal2 = kTools.RGBA(230f, 191f, 158f, 255f);
    private static Color _colorSchemeNormalMarker = kTools.RGBA(182f, 187f, 147f, 255f);

    private static Color _colorSchemeVanilla1 = kTools.RGBA(250f, 247f, 225f, 255f);
    private static Color _colorSchemeVanilla2 = kTools.RGBA(241f, 225f, 174f, 255f);
    private static Color _colorSchemeVanillaMarker = kTools.RGBA(182f, 187f, 147f, 255f);
    /// <summary>
    /// The only scheme that also has its own button marking color.
    /// </summary>
    private static Color _ColorSchemeVanillaButtonMarkings = kTools.RGBA(200f, 150f, 70f, 255f);

    private static Color _colorSchemeLight1 = kTools.RGBA(215f, 198f, 172f, 255f);
    private static Color _colorSchemeLight2 = kTools.RGBA(152f, 139f, 120f, 255f);
    private static Color _colorSchemeLightMarker = kTools.RGBA(182f, 187f, 147f, 255f);

    private static Color _colorSchemeBlue1 = kTools.RGBA(254f, 255f, 253f, 255f);
    private static Color _colorSchemeBlue2 = kTools.RGBA(191f, 228f, 255f, 255f);
    private static Color _colorSchemeBlueMarker = kTools.RGBA(101f, 233f, 177f, 255f);

    private static Color _colorSchemeOrange1 = kTools.RGBA(230f, 210f, 185f, 255f);
    private static Color _colorSchemeOrange2 = kTools.RGBA(200f, 150f, 70f, 255f);
    private static Color _colorSchemeOrangeMarker = kTools.RGBA(255f, 120f, 30f, 255f);

    /// <summary>
    /// Both white-scheme cell colors are equal, so under this scheme regions show no alternation.
    /// </summary>
    private static Color _colorSchemeWhite1 = new Color(1f, 0.9607843f, 0.92156863f);
    private static Color _colorSchemeWhite2 = new Color(1f, 0.9607843f, 0.92156863f);
    private static Color _colorSchemeWhiteMarker = kTools.RGBA(246f, 170f, 120f, 255f);

    private static Color _colorSchemeGray1 = new Color(0.8235294f, 0.8235294f, 0.8235294f);
    private static Color _colorSchemeGray2 = new Color(0.627451f, 0.627451f, 0.627451f);
    private static Color _colorSchemeGrayMarker = kTools.RGBA(246f, 170f, 120f, 255f);

    /// <summary>
    /// Static like the other current* fields, so every instance shares them, and any instance's
    /// Awake resets them all to the default scheme.
    /// </summary>
    public static Color currentColorMarker = UnityEngine.Color.white;

    public static Color currentColorButtonMarkings = UnityEngine.Color.white;       
	#endregion
	
	#region Unity Functions		
    /// <summary>
    /// Runs for every instance and overwrites the shared current* colors with the default scheme,
    /// replacing any scheme chosen earlier until ChangeColorTheme runs again.
    /// </summary>
    private void Awake()
    {
        currentColorNormal1 = _colorSchemeNormal1;
        currentColorNormal2 = _colorSchemeNormal2;
        currentColorButtons = Color.white;
        currentColorMarker = _colorSchemeNormalMarker;
        currentColorButtonMarkings = kTools.RGBA(206f, 156f, 71f, 255f);
    }

    /// <summary>
    /// Given the saved gameplay color scheme setting, this method sets the active color
    /// sceme to that colorscheme.
    /// </summary>
    public static void ChangeColorTheme()
    {
        // Values outside 0-6 match no case and leave every current color unchanged. Only case 5
        // writes currentColorButtonMarkings, so switching from scheme 5 to another scheme keeps
        // the case-5 button markings.
        switch (Globals.savegame.colorSchemeGameplay)
        {
            case 0: // gray orange
                currentColorNormal1 = _colorSchemeOrange1;
                currentColorNormal2 = _colorSchemeOrange2;
                currentColorMarker = _colorSchemeOrangeMarker;
                break;
            case 1: // white 
                currentColorNormal1 = _colorSchemeWhite1;
                currentColorNormal2 = _colorSchemeWhite2;
                currentColorMarker = _colorSchemeWhiteMarker;
                break;
            case 2: // gray
                currentColorNormal1 = _colorSchemeGray1;
                currentColorNormal2 = _colorSchemeGray2;
                currentColorMarker = _colorSchemeGrayMarker;
                break;
            case 3: // orange
                currentColorNormal1 = _colorSchemeNormal1;
                currentColorNormal2 = _colorSchemeNormal2;
                currentColorMarker = _colorSchemeNormalMarker;
                break;
            case 4: // blue
                currentColorNormal1 = _colorSchemeBlue1;
                currentColorNormal2 = _colorSchemeBlue2;
                currentColorMarker = _colorSchemeBlueMarker;
                break;
            case 5: // classic
                currentColorNormal1 = _colorSchemeVanilla1;
                currentColorNormal2 = _colorSchemeVanilla2;
                currentColorMarker = _colorSchemeVanillaMarker;
                currentColorButtonMarkings = _ColorSchemeVanillaButtonMarkings;
                break;
            case 6: // gray brown
                currentColorNormal1 = _colorSchemeLight1;
                currentColorNormal2 = _colorSchemeLight2;
                currentColorMarker = _colorSchemeLightMarker;
                break;
        }
    }	
	#endregion
    
	#region Respond To Events		
	/// <summary>
	/// Given an X-posiion measured from the left edge in UnityEngine Points or Pixels, this method
    /// will convert the passed in x pixel position measured from the left edge
    /// to a cell number.  This method is used to determine which cell a mouse
    /// click position refers to when a user clicks in the puzzle board.
	/// </summary>
	public float GetClickCellX(float clickedX)
	{
        // Board size in the same units as clickedX after the branch below; only the LessThan2_3
        // branch rescales it into screen pixels.
        float puzzlePixelSizeLocal = puzzlePixelSize;

        // Because puzzlePixelSize equals OriginalScreenWidth after StretchBackground, the term
        // (OriginalScreenWidth - size) / 2 is zero in the iPad and default branches. There, only
        // the fixed offsets and the scale factors move the click.
        if (Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.iPad)
        {
            clickedX -= 64f;
            clickedX -= (Globals.norvitiaPlatform.OriginalScreenWidth - puzzlePixelSizeLocal) / 2f;
            clickedX -= (Globals.norvitiaPlatform.OriginalScreenWidth - puzzlePixelSizeLocal) / 2f;
        }
        else if (Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.iPadRetina)
        {
            // Retina coordinates are halved to iPad units before the same offsets are applied.
            clickedX /= 2f;
            clickedX -= 64f;
            clickedX -= (Globals.norvitiaPlatform.OriginalScreenWidth - puzzlePixelSizeLocal) / 2f;
            clickedX -= (Globals.norvitiaPlatform.OriginalScreenWidth - puzzlePixelSizeLocal) / 2f;
        }
        else if (Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.LessThan2_3)
        {
            // Scales the board into screen pixels and removes the horizontal margin. Example:
            // ScreenWidth 1200, size 320 and aspect 3 give a 960 px board and a margin of (1200 -
            // 960) / 2 = 120, so a click at 600 becomes 480.
            puzzlePixelSizeLocal = puzzlePixelSize * aspect;

            clickedX -= (Globals.norvitiaPlatform.ScreenWidth - puzzlePixelSizeLocal) / 2f;
        }
        else
        {
            // Converts screen pixels to original units. Example: with ScreenWidth 1080 and
            // OriginalScreenWidth 320, a click at 540 becomes 160.
            clickedX *= Globals.norvitiaPlatform.OriginalScreenWidth / Globals.norvitiaPlatform.ScreenWidth;
            clickedX -= (Globals.norvitiaPlatform.OriginalScreenWidth - puzzlePixelSizeLocal) / 2f;            
        }

        // Maps the board-relative position to cells, e.g. 480 / 960 * 9 = 4.5 or 160 / 320 * 9 =
        // 4.5, which is inside column 4. The result stays fractional, and clicks outside the board
        // give values below 0 or at least the width.
        clickedX = (clickedX) / puzzlePixelSizeLocal * Globals.gameBehavior.puzzleSetup.width;

        return clickedX;
	}

    /// <summary>
    /// Restores a tile's base color: the cage color on Killer boards, otherwise the scheme color
    /// for its region class. Any exception from the lookups, for example when the tile grid has not
    /// been created yet, is swallowed and the tile keeps its color.
    /// </summary>
    public void ColorCell(int x, int y)
    {
        try
        {

            if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
            {
                ColorCell(x, y, Globals.gameBehavior.currentKiller.cages[Globals.gameBehavior.currentKiller.GetCageId(x, y)].color);
            }
            else
            {
                ColorCell(x, y, GetCurrentColor(GetCellColorClass(x, y)));
            }
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Indexes the fixed 9x9 tile grid, so Setup must have created the grid and x and y must be
    /// 0-8.
    /// </summary>
    public void ColorCell(int x, int y, Color c)
    {
        spriteKillerTiles[x, y].color = c;
    }	

	/// <summary>
	/// Given an Y-position measured from the top edge in iOS S-Points or Android Points or Pixels, this method
    /// will convert the passed in y point position measured from the top edge
    /// to a cell number.  This method is used to determine which cell a mouse
    /// click position refers to when a user clicks in the puzzle board.
	/// </summary>
	public float GetClickCellY(float clickedY)
	{
        // Flips the coordinate so it counts from the opposite screen edge, then removes the
        // vertical margin computed in SetupSize.
        clickedY = Globals.norvitiaPlatform.ScreenHeight - clickedY;
        clickedY -= puzzleStartY;        

		// Divides by the board height in screen pixels, which is the board size times aspect
		// because the board is square. Example: size 320, aspect 2 and a point 320 px into the
		// board give 320 / 640 * 9 = 4.5, inside row 4.
		clickedY /= puzzlePixelSize * aspect;
        
		clickedY *= Globals.gameBehavior.puzzleSetup.height;        
        
		return clickedY;
	}
	#endregion	
	
	#region Independant Functions   
    /// <summary>
    /// aspect is screen pixels per board unit, and puzzleStartY is the vertical margin in screen
    /// pixels before the board. Only SetupSize sets them and aspect stays 0 until then, so click
    /// conversion needs SetupSize to have run first.
    /// </summary>
    float aspect = 0f;
    float puzzleStartY;     

    public void SetupSize()
    {      
        // iPad and iPadRetina use fixed values, with the retina values doubled.
        if (Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.iPad)
        {
            aspect = 1f;
            puzzleStartY = 32f;
        }
        else if (Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.iPadRetina)
        {
            aspect = 2f;
            puzzleStartY = 64f;
        }
        else
        {            
            // Narrow screens scale by height and other screens scale by width.
            if (Globals.norvitiaPlatform.screenVariation == NorvitiaPlatform.ScreenVariation.LessThan2_3)
            {
                aspect = Globals.norvitiaPlatform.ScreenHeight / Globals.norvitiaPlatform.OriginalScreenHeight;
            }
            else
            {
                aspect = Globals.norvitiaPlatform.ScreenWidth / Globals.norvitiaPlatform.OriginalScreenWidth;
            }

            // Computes (ScreenHeight - aspect * OriginalScreenHeight) / 2, the margin left around
            // the scaled layout. Example: ScreenHeight 2000 with a scaled height of 1500 gives
            // 250. When the scaled layout is taller than the screen the value is negative, and it
            // is clamped to 0.
            puzzleStartY = aspect * Globals.norvitiaPlatform.OriginalScreenHeight;
            puzzleStartY = 1f - puzzleStartY / Globals.norvitiaPlatform.ScreenHeight;
            puzzleStartY *= Globals.norvitiaPlatform.ScreenHeight;
            puzzleStartY /= 2f;

            if (puzzleStartY < 0)
            {
                puzzleStartY = 0;
            }
        }        

        // Sets puzzlePixelSize and cellPixelSize, which every later Setup step reads.
        StretchBackground();
    }	

    /// <summary>
    /// This method will reposition and adjust all the background and border sprites based on the puzzle type being played.
    /// </summary>
    public void Setup()
    {
        // The order matters, because SetupSize fixes the board and cell sizes that border, number,
        // markup and tile placement all read.
        SetupSize();
        StretchBorders();
        PositionNumbers();
        PositionMarkups();

        // Puzzle types not listed here reach no case and keep their existing tiles.
        switch (Globals.gameBehavior.puzzleSetup.sudokuType)
        {
            case PuzzleSetup.SudokuType.Sudoku9x9:
            case PuzzleSetup.SudokuType.Sudoku6x6:
            case PuzzleSetup.SudokuType.Wordoku:
                SetupRegularBackground();
                break;
            case PuzzleSetup.SudokuType.Killer:
                SetupKillerBackground();
                break;
        }
    }

    /// <summary>
    /// Creates the 81 tiles only when the grid does not exist yet. Later calls only recolor them
    /// and show or hide them, so tile positions and scales keep the cellPixelSize of the first
    /// call.
    /// </summary>
    private void SetupRegularBackground()
    {
        bool newTransformsRequired = false;

        if (spriteKillerTiles == null) 
        {
            newTransformsRequired = true;
            spriteKillerTiles = new tk2dSprite[9, 9];
        }

        // The flash sequence grid is shared with the Killer setup and is created by whichever runs
        // first.
        if (tweenTileFlashChains == null) 
        {
            tweenTileFlashChains = new Sequence[9, 9];
        }
        
        for (int x = 0; x < 9; x++)
        {
            for (int y = 0; y < 9; y++)
            {
                Transform tile = null;

                if (newTransformsRequired)
                {
                    tile = Instantiate(prefabKillerTile);
                    tile.parent = transKillerBackground;
                    tile.localPosition = Vector3.zero;

                    // Rows go downward: tile (x, y) sits at x * cell - 1, -y * cell, just in front
                    // of the container's z. With a cell size of 35.56, tile (2, 3) lands at 70,
                    // -107.
                    tile.localPosition = new Vector3(
                        Mathf.RoundToInt(x * cellPixelSize) - 1,
                        Mathf.RoundToInt(((-1) * y * cellPixelSize)),
                        transKillerBackground.localPosition.z - 0.1f);

                    // Scale factor for the prefab, e.g. 35.56 / 32 ≈ 1.11.
                    float tileAspect = cellPixelSize / 32f;
                    tile.localScale = new Vector3(tileAspect, tileAspect, tileAspect);

                    spriteKillerTiles[x, y] = tile.GetComponent<tk2dSprite>();
                }
                else
                {
                    tile = spriteKillerTiles[x, y].transK;
                }

                // Every call recolors each tile by its region class, so this also applies a
                // changed color scheme.
                spriteKillerTiles[x, y].color = GetCurrentColor(GetCellColorClass(x, y));
            }
        }

        // Moves the grid left by half the board minus half a cell; with 320 and 35.56 that gives
        // -142.
        transKillerBackground.SetX(
            -Mathf.RoundToInt(
                puzzlePixelSize / 2f - // middle of board
                cellPixelSize / 2f    // half a cell
            )
        );

        // 6x6 boards anchor the grid vertically from the board size; other types follow the
        // background sprite's Y.
        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6) 
        {
            transKillerBackground.SetY(Mathf.RoundToInt(puzzlePixelSize / 2f - cellPixelSize / 2f));
        }
        else 
        {
            transKillerBackground.SetY(Mathf.RoundToInt(spriteBackground.transK.localPosition.y - cellPixelSize / 2f));
        }

        for (int x = 0; x < 9; x++)
        {
            for (int y = 0; y < 9; y++)
            {
                // A 6x6 board hides every tile with x or y of 6 or more, leaving the top-left 36
                // tiles. Other types show those tiles again, so switching from 6x6 back to 9x9
                // restores the full grid.
                if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
                {
                    if (x >= 6 || y >= 6)
                    {
                        spriteKillerTiles[x, y].gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (x >= 6 || y >= 6)
                    {
                        spriteKillerTiles[x, y].gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 or 1 to pick one of the two alternating cell colors. On 6x6 boards, regions 1, 4
    /// and 5 are class 0; on other boards, even region numbers are class 0.
    /// </summary>
    private int GetCellColorClass(int x, int y)
    {
        int region = Globals.gameBehavior.GetRegion(x, y);

        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            if (region == 1 || region == 4 || region == 5)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        else 
        {
            if (region % 2 == 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }

    private Color GetCurrentColor(int cellClass)
    {
        if (cellClass == 0)
        {
            return currentColorNormal1;
        }
        else
        {
            return currentColorNormal2;
        }
    }

    /// <summary>
    /// Per-cell arrays indexed [x, y], all sized 9x9 whatever the puzzle type. The number and
    /// markup arrays are fetched from gameBehavior on first use and then kept.
    /// </summary>
    Transform[,] transNumbersIndividual;
    Transform[,] transMarkupsIndividual;
    Sequence[,] tweenTileFlashChains;
    tk2dSprite[,] spriteKillerTiles;


    /// <summary>
    /// Unlike the regular setup, this repositions and rescales every tile on each call, then paints
    /// each cage's cells with that cage's color. Cells that appear in no cage keep whatever color
    /// they had.
    /// </summary>
    private void SetupKillerBackground()
    {
        bool newTransformsRequired = false;

        if (spriteKillerTiles == null) 
        {
            newTransformsRequired = true;
        }

        if (newTransformsRequired)
        {
            spriteKillerTiles = new tk2dSprite[9, 9];
        }

        if (tweenTileFlashChains == null) 
        {
            tweenTileFlashChains = new Sequence[9, 9];
        }

        for (int x = 0; x < 9; x++)
        {
            for (int y = 0; y < 9; y++)
            {
                Transform tile = null;

                if (newTransformsRequired)
                {
                    tile = Instantiate(prefabKillerTile);
                }
                else
                {
                    tile = spriteKillerTiles[x, y].transK;
                }

                tile.parent = transKillerBackground;
                
                tile.localPosition = new Vector3(
                    Mathf.RoundToInt(x * cellPixelSize) - 1,
                    Mathf.RoundToInt(((-1) * y * cellPixelSize)),                    
                    transKillerBackground.localPosition.z - 0.1f);
                                
                float tileAspect = cellPixelSize / 32f;
                tile.localScale = new Vector3(tileAspect, tileAspect, tileAspect);
               
                if (newTransformsRequired)
                {
                    spriteKillerTiles[x, y] = tile.GetComponent<tk2dSprite>();
                }
            }
        }    
        
        transKillerBackground.SetX(
            -Mathf.RoundToInt(
                puzzlePixelSize / 2f - // middle of board
                cellPixelSize / 2f    // half a cell
                )
            );

        transKillerBackground.SetY(
            Mathf.RoundToInt(
                spriteBackground.transK.localPosition.y - cellPixelSize / 2f)
            );

        // Cage cell coordinates index the 9x9 tile grid directly, so each one must be 0-8.
        for (int i = 0; i < Globals.gameBehavior.currentKiller.cages.Count; ++i)
        {
            for (int j = 0; j < Globals.gameBehavior.currentKiller.cages[i].cells.Count; ++j)
            {
                spriteKillerTiles[
                    Globals.gameBehavior.currentKiller.cages[i].cells[j].x, 
                    Globals.gameBehavior.currentKiller.cages[i].cells[j].y].color 
                    = 
                    Globals.gameBehavior.currentKiller.cages[i].color;
            }
        }

    }    

    /// <summary>
    /// Puts the markup container at the board's left edge, aligned with the background. Each cell's
    /// markup transform goes at its cell centre shifted by -30 in x and +40 in y, e.g. cell (0, 0)
    /// at size 35.56 gets Floor(17.78) - 30 = -13 and Floor(-17.78) + 40 = 22.
    /// </summary>
    private void PositionMarkups()
    {
        if (transMarkupsIndividual == null)
        {
            transMarkupsIndividual = Globals.gameBehavior.GetMarkupsTrans();
        }

        float offset = 0f;

        // On 6x6 boards the container's Y is raised by half the board size.
        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            offset = _puzzlePixelSize / 2f;
        }

        transMarkups.SetX(Mathf.Floor(-(_puzzlePixelSize / 2f)) - 2f);
        transMarkups.SetY(
            Mathf.Floor(
                transPuzzle.localPosition.y +
                spriteBackground.transK.localPosition.y
            )
            - 6f         
            + offset);

        for (int y = 0; y < 9; y++)
        {
            for (int x = 0; x < 9; x++)
            {
                transMarkupsIndividual[x, y].localPosition =
                    new Vector3(Mathf.Floor(cellPixelSize * x + cellPixelSize / 2f) - 30,
                        Mathf.Floor(cellPixelSize * -y - cellPixelSize / 2f) + 40f
                        , - 0.1f);
            }
        }
    }

    /// <summary>
    /// Places the number container like the markups, but 5 higher, plus half the board on 6x6, and
    /// 1 to the right on Killer boards. Each number sits at its cell centre, e.g. cell (1, 2) at
    /// size 35.56 lands at Floor(53.33) = 53 and Floor(-88.89) = -89.
    /// </summary>
    private void PositionNumbers()
    {
        if (transNumbersIndividual == null)
        {
            transNumbersIndividual = Globals.gameBehavior.GetNumbersTrans();
        }

        float offset = 0f;

        float offsetX = 0f;

        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            offset = _puzzlePixelSize / 2f;                        
        }

        offset += 5;

        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
        {
            offsetX += 1f;
        }

        transNumbers.SetX(Mathf.Floor(-(_puzzlePixelSize / 2f))+offsetX);
        transNumbers.SetY(
            Mathf.Floor(
                transPuzzle.localPosition.y + 
                spriteBackground.transK.localPosition.y + 
                offset
        ));        
        
        for (int y = 0; y < 9; y++)
        {
            for (int x = 0; x < 9; x++)
            {
                transNumbersIndividual[x, y].localPosition =
                    new Vector3(Mathf.Floor(cellPixelSize * x + cellPixelSize / 2f),
                        Mathf.Floor(cellPixelSize * -y - cellPixelSize / 2f)
                        , - 0.1f);
                

                if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
                {
                    Cage thisCage = Globals.gameBehavior.currentKiller.cages[Globals.gameBehavior.currentKiller.GetCageId(x, y)];

                    // On Killer boards, when a cage's sum is above 9, the number in the cell
                    // holding that cage's sum label is moved 4 to the right.
                    if (thisCage.sum > 9)
                    {

                        KillerSumBehavior sumObject = thisCage.sumObject;
                        if (sumObject.cellx == x && sumObject.celly == y)
                        {                            
                            transNumbersIndividual[x, y].SetX(transNumbersIndividual[x, y].localPosition.x + 4f);
                        }
                    }
                }
            }
        }
    }    

    /// <summary>
    /// Aligns the border container with the background, then sizes every line to the board length
    /// and spaces the lines one cell apart.
    /// </summary>
    private void StretchBorders()
    {
		transBorders.localPosition = spriteBackground.transK.localPosition;
        transBorders.SetZ(0);		
        
        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            // 6x6 vertical lines: indices 7-13 sit at (index - 10) cells, which is -3 to +3 cells
            // around the container's origin.
            for (int x = 7; x < 14; x++)
            {
                spriteBorders[x].dimensions = new Vector2(
                    spriteBorders[x].dimensions.x,
                    _puzzlePixelSize                    
                    );
                
                spriteBorders[x].transK.SetX(Mathf.Floor(((x - 10) * cellPixelSize)));
            }
            
            for (int y = 0; y < 7; y++)
            {
                int xLengthDifference = 0;

                if (y == 6 || y == 0)
                {
                    xLengthDifference = 2;
                }

                spriteBorders[y].dimensions = new Vector2(
                    _puzzlePixelSize + xLengthDifference,
                    spriteBorders[y].dimensions.y);
    
                spriteBorders[y].transK.SetY(Mathf.Floor(y * -cellPixelSize + _puzzlePixelSize / 2f));
            }
        }
        else
        {
            // 9x9 vertical lines: index 10 sits at -size/2 and index 19 at +size/2. For example,
            // with 320 and 35.56, index 13 lands at Floor(106.67 - 160) = -54.
            for (int x = 10; x < 20; x++)
            {

                spriteBorders[x].dimensions = new Vector2(
                    spriteBorders[x].dimensions.x,
                    _puzzlePixelSize    
                    );

                spriteBorders[x].transK.SetX(Mathf.Floor(((x - 10) * cellPixelSize - _puzzlePixelSize / 2f)));
            }
            
            for (int y = 0; y < 10; y++)
            {
                int xLengthDifference = 0;

                if (y == 9 || y == 0)
                {
                    xLengthDifference = 2;
                }

                spriteBorders[y].dimensions = new Vector2(
                    _puzzlePixelSize + xLengthDifference,
                    spriteBorders[y].dimensions.y);
    
                spriteBorders[y].transK.SetY(Mathf.Floor(y * -cellPixelSize));

            }
        }
    }

    /// <summary>
    /// Sizes the background, then derives the board and cell sizes from its width, so
    /// puzzleSetup.width must be nonzero.
    /// </summary>
    private void StretchBackground()
    {
        if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
        {
            StretchBackground6x6();
        }
        else
        {
            StretchBackground9x9();
        }
        
        _puzzlePixelSize = spriteBackground.dimensions.x;

        _cellSize = _puzzlePixelSize / Globals.gameBehavior.puzzleSetup.width;
    }

    /// <summary>
    /// Makes the background a square with sides of OriginalScreenWidth and sets the puzzle
    /// container's Y.
    /// </summary>
    private void StretchBackground9x9()
    {
        spriteBackground.dimensions = new Vector3(
            Globals.norvitiaPlatform.OriginalScreenWidth,
            Globals.norvitiaPlatform.OriginalScreenWidth,
            1);
        transPuzzle.SetY(160);
    }

    /// <summary>
    /// Uses the same square size and Y as the 9x9 layout; the 6x6 differences come from offsets in
    /// the other setup methods.
    /// </summary>
    private void StretchBackground6x6()
    {
        spriteBackground.dimensions = new Vector3(
            Globals.norvitiaPlatform.OriginalScreenWidth,
            Globals.norvitiaPlatform.OriginalScreenWidth,
            1);

        transPuzzle.SetY(160);
    }    	

	#endregion

	#region Completed Group Coloring  

    /// <summary>
    /// This method will animate the cells in a given row to flash with highlight completion color then fade back to normal color.
    /// </summary>
    public void StartRowCompleteFlash(int y, int width)
    {
        // make sure no number is in selected state when a highlight completion is detected
        // this prevents unintentionally changing a completed number to the selected state color
        Globals.gameBehavior.DeSelectCell(false);

        // Needs the tiles and flash sequences created by Setup, and width must not exceed 9.
        for (int x = 0; x < width; x++)
        {	
			// The color to return to is the cage color on Killer boards, the existing-number color
			// when the cell holds the currently selected number, and the scheme color otherwise.
			Color origColor;

            if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
            {
                origColor = Globals.gameBehavior.currentKiller.cages[Globals.gameBehavior.currentKiller.GetCageId(x, y)].color;
            }
            else if (Globals.gameBehavior.CellNumberGetNumberInt(x, y) > 0 &&
                Globals.gameBehavior.currentSelectedNumber == Globals.gameBehavior.CellNumberGetNumberInt(x, y))
            {
                origColor = Globals.gameBehavior.ColorCellExistingNumber;
            }
            else
            {
                origColor = GetCurrentColor(GetCellColorClass(x, y));
            }

            // A C# for-loop variable is shared across iterations, so capturing x directly would
            // make every callback see its final value; these copies give each callback its own
            // coordinates.
            int tempx = x;
            int tempy = y;
            // Each cell gets a new sequence that goes to the highlight color over 0.7 s, then back
            // over 0.7 s, and is destroyed after completing. Any sequence already stored for that
            // cell is replaced in the array.
            tweenTileFlashChains[x, y] = DOTween.Sequence();
            tweenTileFlashChains[x, y].OnComplete(delegate { OnFlashComplete(tempx, tempy); });
            tweenTileFlashChains[x, y].SetAutoKill(true);
            tweenTileFlashChains[x, y].Append(spriteKillerTiles[x, y].DOColor(Globals.gameBehavior.ColorHighlightComplete, FlashFadeSpeed));
            tweenTileFlashChains[x, y].Append(spriteKillerTiles[x, y].DOColor(origColor, FlashFadeSpeed));
            tweenTileFlashChains[x, y].Play();           

        }
    }

    /// <summary>
    /// This method will animate the cells in a given column to flash with highlight completion color then fade back to normal color.
    /// </summary>
    public void StartColumnCompleteFlash(int x, int height)
    {
        // make sure no number is in selected state when a highlight completion is detected
        // this prevents unintentionally changing a completed number to the selected state color
        Globals.gameBehavior.DeSelectCell(false);

        for (int y = 0; y < height; y++)
        {
            Color origColor;

            if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
            {
                origColor = Globals.gameBehavior.currentKiller.cages[Globals.gameBehavior.currentKiller.GetCageId(x, y)].color;
            }
            else if (Globals.gameBehavior.CellNumberGetNumberInt(x, y) > 0 &&
                Globals.gameBehavior.currentSelectedNumber == Globals.gameBehavior.CellNumberGetNumberInt(x, y))
            {
                origColor = Globals.gameBehavior.ColorCellExistingNumber;
            }
            else
            {
                origColor = GetCurrentColor(GetCellColorClass(x, y));
            }

            int tempx = x;
            int tempy = y;
            tweenTileFlashChains[x, y] = DOTween.Sequence();
            tweenTileFlashChains[x, y].OnComplete(delegate { OnFlashComplete(tempx, tempy); });
            tweenTileFlashChains[x, y].SetAutoKill(true);
            // The first leg here lasts 0.595 s, so a column flash ends 0.105 s before a row flash
            // started at the same moment.
            tweenTileFlashChains[x, y].Append(spriteKillerTiles[x, y].DOColor(Globals.gameBehavior.ColorHighlightComplete, 0.595f));
            tweenTileFlashChains[x, y].Append(spriteKillerTiles[x, y].DOColor(origColor, FlashFadeSpeed));
            tweenTileFlashChains[x, y].Play();           

        }
    }	

    /// <summary>
    /// This method will animate the cells in a given region to flash with highlight completion color then fade back to normal color.
    /// </summary>
    public void StartRegionCompleteFlash(int startx, int starty, int width, int height)
    {
        // make sure no number is in selected state when a highlight completion is detected
        // this prevents unintentionally changing a completed number to the selected state color
        Globals.gameBehavior.DeSelectCell(false);

        // Covers the rectangle startx to startx + width - 1 by starty to starty + height - 1,
        // which must lie within 0-8.
        for (int x = startx; x < startx + width; x++)
        {
            for (int y = starty; y < starty + height; y++)
            {
                Color origColor;

                if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
                {
                    origColor = Globals.gameBehavior.currentKiller.cages[Globals.gameBehavior.currentKiller.GetCageId(x, y)].color;
                }
                else if (Globals.gameBehavior.CellNumberGetNumberInt(x, y) > 0 && 
                    Globals.gameBehavior.currentSelectedNumber == Globals.gameBehavior.CellNumberGetNumberInt(x, y))
                {
                    origColor = Globals.gameBehavior.ColorCellExistingNumber;
                }                
                else
                {
                    origColor = GetCurrentColor(GetCellColorClass(x, y));
                }

                int tempx = x;
                int tempy = y;
                tweenTileFlashChains[x, y] = DOTween.Sequence();
                tweenTileFlashChains[x, y].OnComplete(delegate { OnFlashComplete(tempx, tempy); });
                tweenTileFlashChains[x, y].SetAutoKill(true);
                tweenTileFlashChains[x, y].Append(spriteKillerTiles[x, y].DOColor(Globals.gameBehavior.ColorHighlightComplete, FlashFadeSpeed));
                tweenTileFlashChains[x, y].Append(spriteKillerTiles[x, y].DOColor(origColor, FlashFadeSpeed));
                tweenTileFlashChains[x, y].Play();               

            }
        }
    }

    /// <summary>
    /// This method fires and once the flashing animation completes, the colors are set to the normal non-completed color again.
    /// </summary>
    private void OnFlashComplete(int x, int y)
    {
        // Recomputes the final color from the state at completion, because the cell value or the
        // selected number can change during the flash. The two conditions are complements, so
        // exactly one branch sets the color.
        if (Globals.gameBehavior.CellNumberGetNumberInt(x, y) == 0 ||
            Globals.gameBehavior.currentSelectedNumber != Globals.gameBehavior.CellNumberGetNumberInt(x, y))
        {
            if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Killer)
            {
                spriteKillerTiles[x, y].color = Globals.gameBehavior.currentKiller.cages[Globals.gameBehavior.currentKiller.GetCageId(x, y)].color;
            }
            else
            {
                spriteKillerTiles[x, y].color = GetCurrentColor(GetCellColorClass(x, y));
            }
        }
        else if (Globals.gameBehavior.CellNumberGetNumberInt(x, y) > 0 &&
                Globals.gameBehavior.currentSelectedNumber == Globals.gameBehavior.CellNumberGetNumberInt(x, y))
        {
            spriteKillerTiles[x, y].color = Globals.gameBehavior.ColorCellExistingNumber;            
        }

        // When the savegame inputMethod flag is set, CheckRevertToCellSelectionColors runs after
        // the tile color is set, so anything it applies takes precedence.
        if (Globals.savegame.inputMethod)
        {
            Globals.gameBehavior.CheckRevertToCellSelectionColors(x, y);
        }
    }	
	#endregion
}
