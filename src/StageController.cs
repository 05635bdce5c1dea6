/*
 * Keeps hard-coded tile maps for five stages and one battle layout, and a Unity component that
 * drives the stage-selection screen. StageSets stores each map as rows of space-separated tile
 * codes. InitMapSets parses them into a [selection, row, column] array sized by GetSize, and each
 * GetStageN copies one selection out as a two-dimensional grid; GetBattleMap parses its single
 * 16×16 layout directly. StageController resets shared GameManager state when the screen is
 * enabled and started, shows or hides the user panel and turns on the network object. Its button
 * handlers store the chosen stage in GameManager before switching scenes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every GetStageN builds its maps again on each call, so repeated calls allocate and parse all
/// five selections again. The parameters named stageNo in GetSize, GetStateGoals, GetMapLength,
/// InitMapSets and GetStageN hide the field of the same name, so those methods read their argument,
/// not the value given to the constructor.
/// </summary>
public class StageSets {

    /// <summary>
    /// Set by the constructor; GetBattleMap overwrites it with 0.
    /// </summary>
    private int stageNo;
    private string[] STAGE_NAMES = new string[] {
        "STAGE 1", 
        "STAGE 2", 
        "STAGE 3", 
        "STAGE 4", 
        "STAGE 5",
    };
    private int TOTAL_STAGES = 5;

    /// <summary>
    /// Indexed [selection, row, column]: one selection of 20×20 tile codes with X2 at [0, 0, 19],
    /// X1 at [0, 19, 0] and S blocks in the other two corners. Its size differs from the {16, 16}
    /// that GetSize(0) reports for the battle layout GetBattleMap returns.
    /// </summary>
    public string[,,] Battle = new string[,,] {
        {
            // Selection 0
            {"S", "S", "G", "G", "F", "G", "G", "G", "G", "F", "G", "G", "G", "G", "G", "F", "G", "G", "G", "X2"},
            {"S", "S", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G"},
            {"S", "S", "R", "G", "G", "G", "G", "G", "G", "G", "G", "T", "G", "G", "G", "G", "G", "R", "G", "G"},
            {"S", "S", "R", "G", "G", "R", "G", "G", "G", "G", "G", "T", "G", "G", "G", "W", "G", "R", "G", "G"},
            {"S", "S", "R", "G", "G", "R", "R", "G", "G", "G", "G", "G", "G", "G", "G", "W", "G", "R", "G", "G"},
            {"S", "S", "R", "G", "G", "G", "G", "G", "R", "G", "G", "G", "G", "T", "G", "G", "G", "R", "G", "G"},
            {"G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "T", "G", "G", "G", "G", "G", "G"},
            {"G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G"},
            {"G", "G", "T", "T", "G", "G", "G", "F", "W", "W", "W", "W", "F", "G", "G", "G", "T", "T", "G", "G"},
            {"G", "G", "T", "T", "G", "G", "G", "G", "W", "W", "W", "W", "G", "G", "G", "G", "T", "T", "G", "G"},
            {"G", "G", "T", "T", "G", "G", "G", "G", "W", "W", "W", "W", "G", "G", "G", "G", "T", "T", "G", "G"},
            {"G", "G", "T", "T", "G", "G", "G", "F", "W", "W", "W", "W", "F", "G", "G", "G", "T", "T", "G", "G"},
            {"G", "G", "G", "G", "G", "W", "G", "G", "G", "G", "G", "G", "G", "G", "R", "G", "G", "G", "G", "G"},
            {"G", "G", "G", "G", "G", "W", "G", "G", "G", "G", "G", "G", "G", "G", "R", "G", "G", "G", "G", "G"},
            {"G", "G", "R", "G", "G", "G", "G", "R", "G", "G", "G", "G", "G", "G", "G", "G", "G", "R", "S", "S"},
            {"G", "G", "R", "G", "G", "R", "G", "G", "G", "G", "G", "G", "G", "G", "R", "G", "G", "R", "S", "S"},
            {"G", "G", "R", "G", "R", "R", "G", "G", "T", "G", "G", "R", "G", "G", "G", "G", "G", "R", "S", "S"},
            {"G", "G", "R", "G", "G", "G", "G", "T", "T", "G", "G", "G", "G", "G", "G", "G", "G", "R", "S", "S"},
            {"G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "G", "S", "S"},
            {"X1", "G", "G", "G", "F", "G", "G", "G", "G", "G", "F", "G", "G", "G", "G", "F", "G", "G", "S", "S"},
        },
    };

    public StageSets(int stageNo) {
        this.stageNo = stageNo;
    }

    /// <summary>
    /// Returns {rows, columns} for a stage number, with 0 meaning the battle layout. The parsers
    /// call this on every loop test, so its values must match the map strings: stage 3 yields {10,
    /// 10}, and each of its strings holds ten rows of ten tokens.
    /// </summary>
    public int[] GetSize(int stage) {
        if (stage == 1) {
            return new int[2] { 8, 8 };
        } else if (stage == 2) {
            return new int[2] { 8, 8 };
        } else if (stage == 3) {
            return new int[2] { 10, 10 };
        } else if (stage == 4) {
            return new int[2] { 10, 10 };
        } else if (stage == 5) {
            return new int[2] { 20, 20 };
        } else if (stage == 0) { // battle
            return new int[2] { 16, 16 };
        } else {
            // Any number outside 0–5 lands here. With {0, 0} the parse and copy loops would not
            // run, but every GetStageN calls GetMapLength first, and that throws for such numbers.
            return new int[2] { 0, 0 };
        }
    }

    /// <summary>
    /// Returns three non-decreasing thresholds for a stage; for example, stage 3 gives {40, 60, 80}
    /// and stage 5 gives {50, 70, 100}.
    /// </summary>
    public int[] GetStateGoals(int stageNo) {
        if (stageNo == 1) {
            return new int[]{ 20, 25, 30 };
        } else if (stageNo == 2) {
            return new int[]{ 30, 40, 50 };
        } else if (stageNo == 3) {
            return new int[]{ 40, 60, 80 };
        } else if (stageNo == 4) {
            return new int[]{ 50, 70, 90 };
        } else if (stageNo == 5) {
            return new int[]{ 50, 70, 100 };
        } else {
            // Any stage outside 1–5, including 0 and negative numbers, falls through to three
            // equal values of 100.
            return new int[] { 100, 100, 100 };
        }
    }

    public int GetMapLength(int stageNo) {
        // The index is the stage number. Stage 0 has one selection and stages 1–5 have five each,
        // matching the five mapString entries in every GetStageN.
        int[] MapLengths = new int[]{ 1, 5, 5, 5, 5, 5 };
        // A stage number below 0 or above 5 throws IndexOutOfRangeException here.
        return MapLengths[stageNo];
    }

    /// <summary>
    /// Fills mapSet[selectionNo, *, *] in place from one map string; nothing is returned, so the
    /// caller must pass an array at least GetSize(stageNo) in its last two dimensions.
    /// </summary>
    public void InitMapSets(int stageNo, int selectionNo, string mapString, string[,,] mapSet) {
        int mapLength = this.GetMapLength(stageNo);
        // Each row ends with '\n', so the split leaves one empty element at the end. That element
        // is never read, because the row loop stops at GetSize(stageNo)[0].
        string[] rows = mapString.Split('\n');
        for (int i = 0; i < this.GetSize(stageNo)[0]; i++) {
            // Tokens are split on single spaces, so a double space would yield an empty token that
            // is stored as a tile and shifts the rest of the row. A row with fewer tokens than the
            // width throws IndexOutOfRangeException.
            string[] cols = rows[i].Split(' ');
            for (int j = 0; j < this.GetSize(stageNo)[1]; j++) {
                // For stage 1 with selection 0, row 0 "R G G G G G G X2" gives eight tokens, so
                // mapSet[0, 0, 7] becomes "X2".
                mapSet[selectionNo, i, j] = cols[j];
            }
        }
    }

    // STAGE 1
    // 起点から出発して「倉庫」のブロックまで
    // ちょっとしたゴロゴロを使って、ブロックは突起に引っかからずに移動できる
    // フロアの縁に沿って進もうとすると危ない
    public string[,] GetStage1(int stageNo, int selection) {
        // Parses all five stage-1 layouts and returns the one at index selection, which must be
        // 0–4. Rows here hold eight tokens, so stageNo must be one that GetSize maps to 8×8 (1 or
        // 2). A larger size makes InitMapSets read past the end of a row and throw.
        int mapLength = this.GetMapLength(stageNo);
        // Allocated as [GetMapLength, rows, columns], which is [5, 8, 8] for stage 1.
        string[,,] mapSet = new string[mapLength, GetSize(stageNo)[0], GetSize(stageNo)[1]];
        string[] mapString = {
            "", 
            "", 
            "", 
            "", 
            "",
        };

        //  R: Console
        //  G: Ground
        //  W: Trap Warp
        //  T: Trap Thorns with Charges
        //  F: Check Pan
        //  S: Water Stream Start
        //  X1: Exit for player 1
        //  X2: Exit for player 2
        mapString[0] += "R G G G G G G X2\n";
        mapString[0] += "G G G R R G G G\n";
        mapString[0] += "G G G R R G G G\n";
        mapString[0] += "G R R R R R R G\n";
        mapString[0] += "G R R R R R R G\n";
        mapString[0] += "G G G R R G G G\n";
        mapString[0] += "G G G R R G G G\n";
        mapString[0] += "G G G G G G G R\n";
        mapString[1] += "R R G G G G G X2\n";
        mapString[1] += "G G G R R G G G\n";
        mapString[1] += "G G G R R G G G\n";
        mapString[1] += "G R R R R R R G\n";
        mapString[1] += "G R R R R R R G\n";
        mapString[1] += "G G G R R G G G\n";
        mapString[1] += "G G G R R G G G\n";
        mapString[1] += "G G G G G G G R\n";
        mapString[2] += "R G G G G G G X2\n";
        mapString[2] += "G G R R R R G G\n";
        mapString[2] += "G G G R R G G G\n";
        mapString[2] += "G R R R R R R G\n";
        mapString[2] += "G R R R R R R G\n";
        mapString[2] += "G G G R R G G G\n";
        mapString[2] += "G G R R R R G G\n";
        mapString[2] += "G G G G G G G R\n";
        mapString[3] += "R G R R R R G X2\n";
        mapString[3] += "G G G G G G G R\n";
        mapString[3] += "G G G R R G G G\n";
        mapString[3] += "G R R R R R R G\n";
        mapString[3] += "G R R R R R R G\n";
        mapString[3] += "G G G R R G G G\n";
        mapString[3] += "G G G G G G G G\n";
        mapString[3] += "G G R R R R G R\n";
        mapString[4] += "R G G G G R G X2\n";
        mapString[4] += "G G G R G G G G\n";
        mapString[4] += "G G R R R R G G\n";
        mapString[4] += "G G R G G G G G\n";
        mapString[4] += "G G G G G R G G\n";
        mapString[4] += "G G R R R R G G\n";
        mapString[4] += "G G G G R G G G\n";
        mapString[4] += "G G R G G G G R\n";

        // The loop runs to mapString.Length (5). It stays in bounds only because GetMapLength
        // gives 5 for stages 1–5; stage 0 would allocate one selection and fail at selectionNo 1.
        for (int i = 0; i < mapString.Length; i++) {
            this.InitMapSets(stageNo, i, mapString[i], mapSet);
        }

        // The chosen selection is copied into a fresh array. Changing the result therefore does
        // not touch mapSet, which is rebuilt on the next call anyway.
        string[,] result = new string[GetSize(stageNo)[0], GetSize(stageNo)[1]];

        for (int i = 0; i < result.GetLength(0); i++) {
            for (int j = 0; j < result.GetLength(1); j++) {
                // Selection 1 gives result[0, 1] = "R", because mapString[1] starts with "R R",
                // while selection 0 gives "G" there. A selection of 5 or more throws, since
                // mapSet's first dimension is 5.
                result[i, j] = mapSet[selection, i, j];
            }
        }

        return result;
    }

    // STAGE 2
    // 起点から出発して「倉庫」のブロックまで
    // ちょっとしたゴロゴロを使って、ブロックは突起に引っかからずに移動できる
    // フロアの縁に沿って進もうとすると危ない
    // ブロックは二回移動させる必要がある
    public string[,] GetStage2(int stageNo, int selection) {
        // Same build-and-select steps as GetStage1, with another five 8×8 layouts. stageNo must
        // again size to 8×8 and selection must be 0–4.
        int mapLength = this.GetMapLength(stageNo);
        string[,,] mapSet = new string[mapLength, GetSize(stageNo)[0], GetSize(stageNo)[1]];
        string[] mapString = {
            "", 
            "", 
            "", 
            "", 
            "",
        };

        //  R: Console
        //  G: Ground
        //  W: Trap Warp
        //  T: Trap Thorns with Charges
        //  F: Check Pan
        //  S: Water Stream Start
        //  X1: Exit for player 1
        //  X2: Exit for player 2
        mapString[0] += "G G G G G G G X2\n";
        mapString[0] += "G T G G G R G R\n";
        mapString[0] += "G T R R R T G R\n";
        mapString[0] += "G G G R T T G R\n";
        mapString[0] += "G R R R R R G G\n";
        mapString[0] += "G G R G G G G G\n";
        mapString[0] += "G G G G R G G G\n";
        mapString[0] += "G R R R R R G G\n";
        mapString[1] += "T T G R G G G X2\n";
        mapString[1] += "T G G G G R G R\n";
        mapString[1] += "G G G R R T G R\n";
        mapString[1] += "G G G R T T G R\n";
        mapString[1] += "R R G R R R G G\n";
        mapString[1] += "G G G G G G G G\n";
        mapString[1] += "G R G R G G G G\n";
        mapString[1] += "G G G R R R G G\n";
        mapString[2] += "T G G R G G G X2\n";
        mapString[2] += "T G G G G G G R\n";
        mapString[2] += "T G R G G T G R\n";
        mapString[2] += "T G G G G R G G\n";
        mapString[2] += "R R R R G R G G\n";
        mapString[2] += "G G G R G R G G\n";
        mapString[2] += "G G G G G G G G\n";
        mapString[2] += "G T T R R R G G\n";
        mapString[3] += "G G G R G G G X2\n";
        mapString[3] += "G G G G G R G R\n";
        mapString[3] += "G G T T T T G R\n";
        mapString[3] += "G G G R T T G R\n";
        mapString[3] += "R G R R R R G G\n";
        mapString[3] += "G G R G G G G G\n";
        mapString[3] += "G G G G R G G G\n";
        mapString[3] += "G R R R R R G G\n";
        mapString[4] += "T T T G G G G X2\n";
        mapString[4] += "T T G G T G G G\n";
        mapString[4] += "T T G G T T G R\n";
        mapString[4] += "G T G G R T G R\n";
        mapString[4] += "G R G G R R G G\n";
        mapString[4] += "G G R G R R G G\n";
        mapString[4] += "G G G G G G G G\n";
        mapString[4] += "G R R R R R G G\n";

        // Each call overwrites only its own selection slice, so the order of the five calls does
        // not change the result.
        for (int i = 0; i < mapString.Length; i++) {
            this.InitMapSets(stageNo, i, mapString[i], mapSet);
        }

        string[,] result = new string[GetSize(stageNo)[0], GetSize(stageNo)[1]];

        for (int i = 0; i < result.GetLength(0); i++) {
            for (int j = 0; j < result.GetLength(1); j++) {
                result[i, j] = mapSet[selection, i, j];
            }
        }

        return result;
    }

    // STAGE 3
    // コンソールが見えない
    // 倉庫番の特異なルールによって、壁の隙間や上部に落ちた際に戻れなくなる
    public string[,] GetStage3(int stageNo, int selection) {
        // Same steps with ten tokens per row, so stageNo must be 3 or 4 for GetSize to give {10,
        // 10}; selection is 0–4.
        int mapLength = this.GetMapLength(stageNo);
        string[,,] mapSet = new string[mapLength, GetSize(stageNo)[0], GetSize(stageNo)[1]];
        string[] mapString = {
            "", 
            "", 
            "", 
            "", 
            "",
        };

        //  R: Console
        //  G: Ground
        //  W: Trap Warp
        //  T: Trap Thorns with Charges
        //  F: Check Pan
        //  S: Water Stream Start
        //  X1: Exit for player 1
        //  X2: Exit for player 2
        mapString[0] += "R G G G R G G G R X2\n";
        mapString[0] += "G G R G G G R G G G\n";
        mapString[0] += "R G G R R G G W W G\n";
        mapString[0] += "G G R T T R G W W G\n";
        mapString[0] += "G R R T T R G G G G\n";
        mapString[0] += "G G T T T T R R G R\n";
        mapString[0] += "R G W W G G G G G G\n";
        mapString[0] += "G G W W G R R G G G\n";
        mapString[0] += "G G G G G R R G G R\n";
        mapString[0] += "G G G G F G R R G G\n";
        mapString[1] += "R G G G R G G G R X2\n";
        mapString[1] += "G G R G G G R G G G\n";
        mapString[1] += "R G G R R G G W W G\n";
        mapString[1] += "G G R T T R G W W G\n";
        mapString[1] += "G R R T T R G G G G\n";
        mapString[1] += "G R T T T T R R G R\n";
        mapString[1] += "G G W W G R F G G G\n";
        mapString[1] += "R G W W G G G G G G\n";
        mapString[1] += "G G G G G R R G G R\n";
        mapString[1] += "G G G G R R R R G G\n";
        mapString[2] += "R G G G R G G G R X2\n";
        mapString[2] += "G G R G G G R G G G\n";
        mapString[2] += "G G G R R G G W W G\n";
        mapString[2] += "G R R T T R G W W G\n";
        mapString[2] += "G G R T T R G G G G\n";
        mapString[2] += "R G T T T T R R G R\n";
        mapString[2] += "R G W W G G G G G G\n";
        mapString[2] += "G G W W R R R G G G\n";
        mapString[2] += "G G G G G G G G R R\n";
        mapString[2] += "G G G G F G R R T T\n";
        mapString[3] += "G G G R G G G R G X2\n";
        mapString[3] += "G R G G G R G G G G\n";
        mapString[3] += "G R G R R G G W W G\n";
        mapString[3] += "G G R T T R G W W G\n";
        mapString[3] += "R G R T T R G G G G\n";
        mapString[3] += "G G T T T T R R G R\n";
        mapString[3] += "G R W W W T R G G G\n";
        mapString[3] += "G G G G G G G G G G\n";
        mapString[3] += "G G G W W R R G G R\n";
        mapString[3] += "G G F W W G R R G G\n";
        mapString[4] += "R G G G R R R G G X2\n";
        mapString[4] += "G G R G R G G G G R\n";
        mapString[4] += "G R R G G G W W G R\n";
        mapString[4] += "G G R T T R W W G R\n";
        mapString[4] += "R G R T T R G G G G\n";
        mapString[4] += "G G T T T T R R G R\n";
        mapString[4] += "G R W W G F R R G G\n";
        mapString[4] += "G G W W G G G G G G\n";
        mapString[4] += "G G G G G G G R G R\n";
        mapString[4] += "G G G G G G R R G G\n";

        for (int i = 0; i < mapString.Length; i++) {
            this.InitMapSets(stageNo, i, mapString[i], mapSet);
        }

        string[,] result = new string[GetSize(stageNo)[0], GetSize(stageNo)[1]];

        for (int i = 0; i < result.GetLength(0); i++) {
            for (int j = 0; j < result.GetLength(1); j++) {
                result[i, j] = mapSet[selection, i, j];
            }
        }

        return result;
    }

    // STAGE 4
    // 壁際を進もうとすると危ない
    // いくつか難しい瞬間の選択がある
    public string[,] GetStage4(int stageNo, int selection) {
        // Same steps with 10×10 layouts; stageNo must be 3 or 4 and selection 0–4.
        int mapLength = this.GetMapLength(stageNo);
        string[,,] mapSet = new string[mapLength, GetSize(stageNo)[0], GetSize(stageNo)[1]];
        string[] mapString = {
            "", 
            "", 
            "", 
            "", 
            "",
        };

        //  R: Console
        //  G: Ground
        //  W: Trap Warp
        //  T: Trap Thorns with Charges
        //  F: Check Pan
        //  S: Water Stream Start
        //  X1: Exit for player 1
        //  X2: Exit for player 2
        mapString[0] += "G G G F R G G G R X2\n";
        mapString[0] += "G G G G R G R G R G\n";
        mapString[0] += "G R R G G G R G R G\n";
        mapString[0] += "G R R G G G G G G G\n";
        mapString[0] += "G G T T T R R G G G\n";
        mapString[0] += "G G T T T R G G G G\n";
        mapString[0] += "G G G G G G G R G G\n";
        mapString[0] += "G G G G R R G R G G\n";
        mapString[0] += "G G G G G R G G G G\n";
        mapString[0] += "G G G G F W W W W W\n";
        mapString[1] += "G G F R R G G G R X2\n";
        mapString[1] += "G G G G R G R G R G\n";
        mapString[1] += "R G R G G G R G R G\n";
        mapString[1] += "R G R G G G G G G G\n";
        mapString[1] += "G G T T T R R G G G\n";
        mapString[1] += "G G T T T R R G G G\n";
        mapString[1] += "G G G G G G G G R G\n";
        mapString[1] += "G G G G R R G R G G\n";
        mapString[1] += "G G G G G R G G G G\n";
        mapString[1] += "G G G G F W W W W W\n";
        mapString[2] += "G G G F R G R G R X2\n";
        mapString[2] += "G G G G R G G G R G\n";
        mapString[2] += "G G R G G G R G R G\n";
        mapString[2] += "G G R G G G G G R G\n";
        mapString[2] += "G R W W W R R G G G\n";
        mapString[2] += "G R W W W R R R R G\n";
        mapString[2] += "G G G G G G G G G G\n";
        mapString[2] += "G G G G R R G R G G\n";
        mapString[2] += "G G G G G F G G G G\n";
        mapString[2] += "G G G G G R R R G G\n";
        mapString[3] += "G G F R G G G R G X2\n";
        mapString[3] += "G G G R G R G R G R\n";
        mapString[3] += "G R G G G R G R G R\n";
        mapString[3] += "G R R G G G G G G G\n";
        mapString[3] += "G T T T T G R G G G\n";
        mapString[3] += "G T T T T G R R G G\n";
        mapString[3] += "G T T G G G G G G G\n";
        mapString[3] += "G T T G R R G R G G\n";
        mapString[3] += "G G G G G R G G G G\n";
        mapString[3] += "G G G G F R G G G G\n";
        mapString[4] += "G G G F R G G R R X2\n";
        mapString[4] += "G G G G G G R R G G\n";
        mapString[4] += "R R G R G G R R G R\n";
        mapString[4] += "R R G G G G G G G R\n";
        mapString[4] += "G G G T T R R G G G\n";
        mapString[4] += "G G T T T R G G G G\n";
        mapString[4] += "G G G G G G G R G G\n";
        mapString[4] += "G G G R R R G R G G\n";
        mapString[4] += "G G G G F R G G G G\n";
        mapString[4] += "G G G G R R G G G G\n";

        for (int i = 0; i < mapString.Length; i++) {
            this.InitMapSets(stageNo, i, mapString[i], mapSet);
        }

        string[,] result = new string[GetSize(stageNo)[0], GetSize(stageNo)[1]];

        for (int i = 0; i < result.GetLength(0); i++) {
            for (int j = 0; j < result.GetLength(1); j++) {
                result[i, j] = mapSet[selection, i, j];
            }
        }

        return result;
    }

    // STAGE 5
    public string[,] GetStage5(int stageNo, int selection) {
        // Same steps with 20×20 layouts. Only stageNo 5 sizes to {20, 20}, so any other value
        // either mis-sizes mapSet or throws in GetMapLength.
        int mapLength = this.GetMapLength(stageNo);
        string[,,] mapSet = new string[mapLength, GetSize(stageNo)[0], GetSize(stageNo)[1]];
        string[] mapString = {
            "", 
            "", 
            "", 
            "", 
            "",
        };

        //  R: Console
        //  G: Ground
        //  W: Trap Warp
        //  T: Trap Thorns with Charges
        //  F: Check Pan
        //  S: Water Stream Start
        //  X1: Exit for player 1
        //  X2: Exit for player 2
        mapString[0] += "G G G G F G G R R G G G G T G G G G G X2\n";
        mapString[0] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[0] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[0] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[0] += "G G G G G G G R R G G G G G G G G G G G\n";
        mapString[0] += "G G G W W G G G G G G G G T T G G G G G\n";
        mapString[0] += "G G G W W G G G G G G G G T T G G G G G\n";
        mapString[0] += "G G G W W W G G F G G G G T T G G G G G\n";
        mapString[0] += "F G G G G G G G G G G G G T T G T R G G\n";
        mapString[0] += "G G G G G G G G G R R G G G G G T R G G\n";
        mapString[0] += "G G W W G R G G G R R G G G G G T R G G\n";
        mapString[0] += "G G W W G R R G G G G G G G G G T R G G\n";
        mapString[0] += "G G G G G G R R R G G G G G T T T R G G\n";
        mapString[0] += "G G G G G G G R R G G W W G R R R R G G\n";
        mapString[0] += "G G G G G G G G R G G W W G R R G G G G\n";
        mapString[0] += "G G G G G G G G G G G W W G G R R G G G\n";
        mapString[0] += "G G G W W G G G G G G G G G G R R G G G\n";
        mapString[0] += "G G G W W G G G W W G G G G G G G G G G\n";
        mapString[0] += "G G G G G G G G W W G G G G G G G G G G\n";
        // X1 is one token although it has two characters. This row still splits into twenty
        // entries: X1, seven G, W W, three G, F, then six G.
        mapString[0] += "X1 G G G G G G G W W G G G F G G G G G G\n";
        mapString[1] += "G G G F G G G R R G G G G T G G G G G X2\n";
        mapString[1] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[1] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[1] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[1] += "G G G G G G G R R G G G G G G G G G G G\n";
        mapString[1] += "F G G W W G G G G G G G G T T G G G G G\n";
        mapString[1] += "R G G W W G G G G G G G G T T G G G G G\n";
        mapString[1] += "G G G W W W G G F G G G G T T G G G G G\n";
        mapString[1] += "G G G G G G G G G G G G G T T G T R G G\n";
        mapString[1] += "G G G G G G G G G R R G G G G G T R G G\n";
        mapString[1] += "G R W W G R G G G R R G G G G G T R G G\n";
        mapString[1] += "G R W W G R R G G G G G G G G G T R G G\n";
        mapString[1] += "G R G G G G R R R G G G G G T T T R G G\n";
        mapString[1] += "G R G G G G G R R G G W W G R R R R G G\n";
        mapString[1] += "G R G G G G G G R G G W W G R R G G G G\n";
        mapString[1] += "G R G G G G G G G G G W W G G R R G G G\n";
        mapString[1] += "G G G W W G G G G G G G G G G R R G G G\n";
        mapString[1] += "G G G W W G G G W W G G G G G G G G G G\n";
        mapString[1] += "G G G G G G G G W W G G G G G G G G G G\n";
        mapString[1] += "X1 G G G G G G G W W G G G F G G G G G G\n";
        mapString[2] += "G G G G G G F R R G G G G T G G G G G X2\n";
        mapString[2] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[2] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[2] += "G F G G G G G R R G G G G T G G G G G G\n";
        mapString[2] += "G G G G G G G R R G G G G G G G G G G G\n";
        mapString[2] += "G G G W W G G G G G G G G T T G G G G G\n";
        mapString[2] += "G G G W W G G G G G G G G T T G G G G G\n";
        mapString[2] += "G G G W W W G G F G G G G T T G G G G G\n";
        mapString[2] += "G G G G G G G G G G G G G T T G T R G G\n";
        mapString[2] += "G G G G G G G G G R R G G G G G T R G G\n";
        mapString[2] += "G G W W G R G G G R R G G G G G T R G G\n";
        mapString[2] += "G G W W G R R G G G G G G G G G T R G G\n";
        mapString[2] += "G G G G G G R R R G G G G G T T T R G G\n";
        mapString[2] += "R G G G G G G R R G G W W G R R R R G G\n";
        mapString[2] += "R G G G G G G G R G G W W G R R G G G G\n";
        mapString[2] += "G G G G G G G G G G G W W G G R R G G G\n";
        mapString[2] += "G G W W W G G G G G G G G G G R R G G G\n";
        mapString[2] += "G G W W W G G G W W G G G G G G G G G G\n";
        mapString[2] += "G G G G G G G G W W G G G G G G G G G G\n";
        mapString[2] += "X1 G G G G G G G W W G G G F G G G G G G\n";
        mapString[3] += "G F G G G G G R R G G G G T G G G G G X2\n";
        mapString[3] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[3] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[3] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[3] += "G G G G G G G R R G G G G G G G G G G G\n";
        mapString[3] += "G G G W W G G G G G G G G T T G G G G G\n";
        mapString[3] += "G G G W W G G G G G G G G T T G G G G G\n";
        mapString[3] += "G G G W W W G G F G G G G T T G G G G G\n";
        mapString[3] += "G G G G G G G G G G G G G T T G T R G G\n";
        mapString[3] += "G G G G G G G G G R R G G G G G T R G G\n";
        mapString[3] += "G F W W G R G G G R R G G G G G T R G G\n";
        mapString[3] += "G G W W G R R G G G G G G G G G T R G G\n";
        mapString[3] += "G G W G G G R R R G G G G G T T T R G G\n";
        mapString[3] += "G G W G G G G R R G G W W G R R R R G G\n";
        mapString[3] += "G G G G G G G G R G G W W G R R G G G G\n";
        mapString[3] += "G G G G G G G G G G G W W G G R R G G G\n";
        mapString[3] += "G G G W W G G G G G G G G G G R R G G G\n";
        mapString[3] += "G G G W W G G G W W G G G G G G G G G G\n";
        mapString[3] += "G G G G G G G G W W G G G G G G G G G G\n";
        mapString[3] += "X1 G G G G G G G W W G G G F G G G G G G\n";
        mapString[4] += "G G G G G G G F R G G G G T G G G G G X2\n";
        mapString[4] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[4] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[4] += "G G G G G G G R R G G G G T G G G G G G\n";
        mapString[4] += "G G G G G G G R R G G G G G G G G G G G\n";
        mapString[4] += "G G F W W G G G G G G G G T T G G G G G\n";
        mapString[4] += "G G G W W G G G G G G G G T T G G G G G\n";
        mapString[4] += "G G G W W W G G F G G G G T T G G G G G\n";
        mapString[4] += "G G G G G G G G G G G G G T T G T R G G\n";
        mapString[4] += "G G G G G G G G G R R G G G G G T R G G\n";
        mapString[4] += "G G W W G R G G G R R G G G G G T R G G\n";
        mapString[4] += "G G W W G R R G G G G G G G G G T R G G\n";
        mapString[4] += "G G G G G G R R R G G G G G T T T R G G\n";
        mapString[4] += "G G G G G G G R R G G W W G R R R R G G\n";
        mapString[4] += "G G G G G G G G R G G W W G R R G G G G\n";
        mapString[4] += "G G G G G G G G G G G W W G G R R G G G\n";
        mapString[4] += "G G G W W G G G G G G G G G G R R G G G\n";
        mapString[4] += "G G G W W G G G W W G G G G G G G G G G\n";
        mapString[4] += "G G G W W W W W W W G G G G G G G G G G\n";
        mapString[4] += "X1 G G W W W W W W W G G G F G G G G G G\n";

        for (int i = 0; i < mapString.Length; i++) {
            this.InitMapSets(stageNo, i, mapString[i], mapSet);
        }

        // For stage 5 the copy loops run 20 × 20 = 400 times, reading one of the five 20×20
        // slices.
        string[,] result = new string[GetSize(stageNo)[0], GetSize(stageNo)[1]];

        for (int i = 0; i < result.GetLength(0); i++) {
            for (int j = 0; j < result.GetLength(1); j++) {
                result[i, j] = mapSet[selection, i, j];
            }
        }

        return result;
    }

    /// <summary>
    /// Builds the single 16×16 battle layout straight into a two-dimensional array, skipping the
    /// three-dimensional selection step that the stage methods use.
    /// </summary>
    public string[,] GetBattleMap(int selection) {
        string mapString = "";
        mapString += "R R R G G G F G G F G G G G G X2\n";
        mapString += "R G G G G G G G G G G G G G G G\n";
        mapString += "R G G G G G G R R G G G G G G G\n";
        mapString += "G G G W W G R R R R G W W G G G\n";
        mapString += "G G G W W G G G G G G W W G G G\n";
        mapString += "G G T T G G T G G T G G T T G G\n";
        mapString += "G G T G G G G G G G G G G T G G\n";
        mapString += "G G T T G R G W W G R G T T G G\n";
        mapString += "G G T T G R G W W G R G T T G G\n";
        mapString += "G G T G G G G G G G G G G T G G\n";
        mapString += "G G T T G G T G G T G G T T G G\n";
        mapString += "G G G W W G G G G G G W W G G G\n";
        mapString += "G G G W W G R R R R G W W G G G\n";
        mapString += "G G G G G G G R R G G G G G G R\n";
        mapString += "G G G G G G G G G G G G G G G R\n";
        mapString += "X1 G G G G G F G G F G G G R R R\n";

        // No parameter or local is named stageNo here, so this assigns the instance field; GetSize
        // then returns {16, 16}. The constructor's value is lost for any later read of the field.
        stageNo = 0;

        string[,] mapSet = new string[GetSize(stageNo)[0], GetSize(stageNo)[1]];
        // The split gives 17 elements: 16 rows plus an empty string after the final '\n'.
        string[] rows = mapString.Split('\n');

        // Only 16 rows are read, so the trailing empty element is never parsed.
        for (int i = 0; i < mapSet.GetLength(0); i++) {
            // Logs each raw row to the Unity console before it is split.
            Debug.Log(rows[i]);
            // As in InitMapSets, tokens are separated by single spaces. "X1 G G G G G F G G F G G
            // G R R R" yields 16 entries, which matches the width.
            string[] cols = rows[i].Split(' ');
            for (int j = 0; j < mapSet.GetLength(1); j++) {
                mapSet[i, j] = cols[j];
            }
        }

        return mapSet;
    }

}

/// <summary>
/// Unity calls OnEnable before Start, so the trial and map-index reset happens first; Start then
/// builds the scene helper and runs Initialize and ResetNetwork. OnEnable runs again each time the
/// component is re-enabled, while Start runs once.
/// </summary>
public class StageController : MonoBehaviour
{
    /// <summary>
    /// Tag placed in brackets at the front of every Debug.Log message from this component.
    /// </summary>
    string UNIQUE_NAME = "STAGE";

    /// <summary>
    /// Scene object that ResetNetwork activates and ClickMoveButton destroys before leaving through
    /// that handler.
    /// </summary>
    public GameObject networkController;
    /// <summary>
    /// Panel whose child Text shows class name, user name and ID; it is hidden when there is no
    /// user.
    /// </summary>
    public GameObject userArea;

    /// <summary>
    /// Assigned in Start. All four button handlers use it, so they depend on Start having run
    /// first.
    /// </summary>
    SceneController sceneScript;

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("[" + UNIQUE_NAME + "] Scene Started.");

        sceneScript = new SceneController("StageScene");

        this.Initialize();
        // Runs after Initialize, so GameManager state and the user panel are set before the
        // network object is made active.
        this.ResetNetwork();
    }

    private void OnEnable()
    {
        GameManager.manager.WriteLog("INFO", "entered stage main window.");

        GameManager gameManager = GameManager.manager;

        // The trial count goes to 0 and the latest map index to -1 on every enable. On first load
        // this happens before Initialize, which does not touch these two values.
        gameManager.SetTrial(0);
        gameManager.SetLatestMapIndex(-1);
    }

    /* First method calls when ready */
    /* 初期化処理 */
    void Initialize()
    {
        Debug.Log("[" + UNIQUE_NAME + "] Initializing...");

        GameManager gameManager = GameManager.manager;

        // Resets GameManager to the stage-screen defaults. The log text after ClearTotalStars
        // lists these same values in this order, so the two must be changed together.
        gameManager.SetMode(MODE.STAGE);
        gameManager.SetState(STATE.NONE);
        gameManager.SetProceed(PROCEED.STOPPED);
        // Current stage stays 0 until ClickStageButton stores a chosen stage.
        gameManager.SetCurrentStage(0);
        gameManager.SetCurrentSpeed(1);
        gameManager.SetCurrentPlayer(0);

        // Commands and total stars are cleared on every Initialize, that is, once per Start.
        gameManager.ClearCommand();
        gameManager.ClearTotalStars();
        GameManager.manager.WriteLog(
            "INFO",
            "stage initialized with STAGE, NONE, STOPPED, 0, 1, 0, CLEAR."
        );

        User user = gameManager.GetUser();
        // A null user is treated as anonymous: the panel is hidden and no user fields are read.
        if (user != null) {
            string className = user.GetClssName();
            string userName = user.GetUserName();
            string userID = user.GetUserId();
            GameManager.manager.WriteLog("INFO", "user authenticated for " + userName);
            // Writes three lines (class name, user name, ID) into the Text component found under
            // userArea, then shows the panel.
            userArea.GetComponentInChildren<Text>().text = className + "\n" + userName + "\n" + userID;
            userArea.SetActive(true);
        } else {
            GameManager.manager.WriteLog("INFO", "user authenticated as anonymous");
            userArea.SetActive(false);
        }

        Debug.Log("[" + UNIQUE_NAME + "] Initialized.");
    }

    /* Rest network connection */
    /* ネットワーク接続を開始/再開 */
    void ResetNetwork()
    {
        Debug.Log("[" + UNIQUE_NAME + "] Network reset...");
        // SetActive(true) has no further effect if the object is already active.
        networkController.SetActive(true);
        GameManager.manager.WriteLog("INFO", "network socket reset.");
        Debug.Log("[" + UNIQUE_NAME + "] Network activated.");
    }

    /*===========================================*
     *【Functions】                              *
     *===========================================*/

    public void ClickStageButton(int stageNo)
    {
        Debug.Log("[" + UNIQUE_NAME + "] A Stage button clicked.");

        // Stage number 0 takes the test path: mode becomes EVALUTION and the current stage is
        // forced to 1. Any other number is stored unchecked, and the mode is left as it is, which
        // is STAGE after Initialize.
        if (stageNo == 0) {
            GameManager.manager.WriteLog("INFO", "going test selected.");
            Debug.Log("[" + UNIQUE_NAME + "] Test selected.");
            GameManager.manager.SetMode(MODE.EVALUTION);
            GameManager.manager.SetCurrentStage(1);
        } else {
            GameManager.manager.WriteLog("INFO", "stage selected: " + stageNo);
            Debug.Log("[" + UNIQUE_NAME + $"] Stage {stageNo} selected.");
            GameManager.manager.SetCurrentStage(stageNo);
        }

        // Both branches update GameManager before this call, so the stage and mode are already
        // stored when the scene change starts.
        sceneScript.ChangeScene("playStageScene");
    }

    public void ClickMoveButton(string targetScene)
    {
        // Only this handler destroys the network object; ClickStageButton leaves it in place.
        // Unity's Destroy takes effect at the end of the current frame, after ChangeScene has been
        // called.
        Destroy(networkController);
        sceneScript.ChangeScene(targetScene);
    }

    public void ClickExpandButton()
    {
        GameManager.manager.WriteLog("INFO", "change resolution.");
        // Logs the request first, then hands the fullscreen change to GameManager.
        GameManager.manager.ChangeFullscreen();
    }

    public void ClickExitButton()
    {
        // Exiting is left to SceneController, created in Start with the name "StageScene".
        sceneScript.ExitGame();
    }
}
