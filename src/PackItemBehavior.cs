/*
 * Drives one pack button on the pack menu: on enable it hooks the tk2d press, release and click
 * events and shows the pack's letter and progress percentage. A click, or a release within half a
 * second of the press, picks the level set and pack number and starts the transition to level
 * selection. Handlers are removed on disable so that re-enabling doesn't add them twice.
 */
using UnityEngine;
using Norvitia;

public class PackItemBehavior : NorvitiaMonoBehaviour 
{
    public tk2dUIItem   uiItem;
    public tk2dTextMesh textDescription;
    public tk2dTextMesh textHeading;
    public int packNumber = 1;
    private float   downTime;
    public const float MOVE_LENGTH = 10.0f;
    private bool    didClickThisFrame = false;

    void SetCorrectDescription()
    {
        // Packs above 9 use level set 1 and the others use set 0; this is assigned before the won
        // and completed stores are fetched.
        if (packNumber > 9)
            Globals.gameBehavior.puzzleSetup.levelSet = 1;
        else
            Globals.gameBehavior.puzzleSetup.levelSet = 0;

        BitStore wonStore = Globals.gameBehavior.GetCurrentBitStore((int)GameBehavior.saves.won);
        BitStore completedStore = Globals.gameBehavior.GetCurrentBitStore((int)GameBehavior.saves.completed);

        // Pack n covers bits (n-1)*100 to n*100-1, so pack 3 reads bits 200 to 299; each level
        // counts once if won and once if completed, up to 200.
        int index = packNumber * 100 - 100 + 1;
        int count = 0;
        for (int i = 0; i < 100; i++)
        {
            if (wonStore.GetBit(i + index - 1))
                count++;
            if (completedStore.GetBit(i + index - 1))
                count++;
        }

        float percent = ((float)count / 200.0f) * 100.0f;
        // Truncation would show 0% for a count of 1 (0.5%), so it is raised to 1; a count of 200
        // gives 100%.
        if (count == 199 || count == 198)
            percent = 99.0f;
        else if (count == 1)
            percent = 1.0f;
        else
            percent = (int)percent;
        textDescription.text = percent + "%";
        textDescription.Commit();

        // Packs 1 to 18 map to the letters A to R; any other number leaves the heading unchanged.
        if (packNumber == 1)
            textHeading.text = "A";
        if (packNumber == 2)
            textHeading.text = "B";
        if (packNumber == 3)
            textHeading.text = "C";
        if (packNumber == 4)
            textHeading.text = "D";
        if (packNumber == 5)
            textHeading.text = "E";
        if (packNumber == 6)
            textHeading.text = "F";
        if (packNumber == 7)
            textHeading.text = "G";
        if (packNumber == 8)
            textHeading.text = "H";
        if (packNumber == 9)
            textHeading.text = "I";
        if (packNumber == 10)
            textHeading.text = "J";
        if (packNumber == 11)
            textHeading.text = "K";
        if (packNumber == 12)
            textHeading.text = "L";
        if (packNumber == 13)
            textHeading.text = "M";
        if (packNumber == 14)
            textHeading.text = "N";
        if (packNumber == 15)
            textHeading.text = "O";
        if (packNumber == 16)
            textHeading.text = "P";
        if (packNumber == 17)
            textHeading.text = "Q";
        if (packNumber == 18)
            textHeading.text = "R";
        textHeading.Commit();
    }
    void OnEnable()
    {
        uiItem.OnDownUIItem += OnDown;
        uiItem.OnReleaseUIItem += OnRelease;
        uiItem.OnClickUIItem += OnClick;
        SetCorrectDescription();
    }

    void OnDisable()
    {
        uiItem.OnDownUIItem -= OnDown;
        uiItem.OnReleaseUIItem -= OnRelease;
        uiItem.OnClickUIItem -= OnClick;
    }

    void OnDown(tk2dUIItem theUIItem)
    {
        didClickThisFrame   = false;
        downTime			= Time.time;
    }

    void OnRelease(tk2dUIItem theUIItem)
    {
        // didClickThisFrame stops a second OnClick when the click event has already fired since
        // OnDown reset the flag.
        if(didClickThisFrame == false && (Time.time - downTime) < 0.5f)
        {
            OnClick(theUIItem);
        }
    }

    void OnClick(tk2dUIItem theUIItem) 
    {
        if (packNumber > 9)
            Globals.gameBehavior.puzzleSetup.levelSet = 1;
        else
            Globals.gameBehavior.puzzleSetup.levelSet = 0;
        Globals.gameBehavior.puzzleSetup.packNo     = packNumber;
        Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectPack, MenuAdminBehavior.MenuType.SelectLevel, 0.0f, false);
        didClickThisFrame = true;
    }
}
