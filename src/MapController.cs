using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Builds a stage's ground tiles and objects under playGround, and keeps playMap, the string grid
/// that other code reads and edits while the stage runs.
/// </summary>
public class MapController : MonoBehaviour
{
    readonly string UNIQUE_NAME = "MAP";
    // 각 스테이지 별 맵 크기 초기화
    public int GetMapLength(int stageNo) {
      // This is indexed by stage number, so stageNo must be 0 to 5; any other value throws
      // IndexOutOfRangeException.
      int[] length = new int[6] {1, 5, 5, 5, 5, 5};
      return length[stageNo];
    }

    // Main Camera, PlayGround, 맵 타일 및 컨텐츠 game object 선언
    public GameObject mainCamera;
    public GameObject playGround;
    public GameObject[,] tilesOnMap;
    public GameObject[,] thingsOnMap;

    // Tile 종류에 따른 GameObject 선언
    public GameObject tankPrefab;
    public GameObject turretPrefab;
    public GameObject facilityPrefab;
    public GameObject grassPrefab;
    public GameObject waterPrefab;
    public GameObject sandPrefab;
    public GameObject bogPrefab;
    public GameObject treesPrefab;
    public GameObject rocksPrefab;

    // Stage 별 map sets
    private StageSets stageSets;
    // 현재 stage number, map size, map sets (str list) 선언
    private int stageNo;
    private int[] mapSize;
    private string[,] playMap;
    
    // 입력된 Stage 번호에 맞는 맵을 생성한다.
    public void CreateMap(int stageNo, int uniqueNo)
    {
      this.stageNo = stageNo;
      // stage map sets 불러오기, 맵 크기 받아오기.
      this.stageSets = new StageSets(1);
      // mapSize is {rows, columns}. Both object arrays below take this shape so their indices line
      // up with playMap.
      this.mapSize = stageSets.GetSize(stageNo);

      // tilesOnMap gameObject 배열 선언
      this.tilesOnMap = new GameObject[mapSize[0], mapSize[1]];
      this.thingsOnMap = new GameObject[mapSize[0], mapSize[1]];

      // playMap에 입력된 stage number의 맵 불러오기
      if (stageNo == 1) {
        // Each stage picks its map and a camera position that frames that map's size. Stage 0
        // loads the battle map instead of a numbered stage.
        this.playMap = stageSets.GetStage1(1, uniqueNo);
        mainCamera.GetComponent<Transform>().position = new Vector3(-0.5f, 10f, 4);
      }
      else if (stageNo == 2) {
        this.playMap = stageSets.GetStage2(2, uniqueNo);
        mainCamera.GetComponent<Transform>().position = new Vector3(-0.5f, 10f, 4);
      }
      else if (stageNo == 3) {
        this.playMap = stageSets.GetStage3(3, uniqueNo);
        mainCamera.GetComponent<Transform>().position = new Vector3(-0.5f, 12f, 5.2f);
      }
      else if (stageNo == 4) {
        this.playMap = stageSets.GetStage4(4, uniqueNo);
        mainCamera.GetComponent<Transform>().position = new Vector3(-0.5f, 12f, 5.2f);
      }
      else if (stageNo == 5) {
        this.playMap = stageSets.GetStage5(5, uniqueNo);
        mainCamera.GetComponent<Transform>().position = new Vector3(0f, 22f, 10f);
      }
      else if (stageNo == 0) {
        this.playMap = stageSets.GetBattleMap(0);
        mainCamera.GetComponent<Transform>().position = new Vector3(7.5f, 18.2f, 8.9f);
      }
      else {
        // An unknown stage number only moves the camera and leaves playMap as it was, so the
        // placement below works on whatever map was set before.
        mainCamera.GetComponent<Transform>().position = new Vector3(-0.5f, 12f, 5.2f);
      }


      PlaceTilesAndThigs();
      
    }

    /// <summary>
    /// Every cell gets exactly one ground tile: S is sand, W water, B bog, and any other code
    /// grass. Only grass cells may also carry an object: T, R, F, H, X1 or X2.
    /// </summary>
    void PlaceTilesAndThigs() {
      // 입력받은 맵의 TILE 정보를 바탕으로, 타일 배치
      int xSize = mapSize[1];
      int zSize = mapSize[0];
      
      for (int i = 0; i < zSize; i++) {
        // 줄 기준 (z axis)
        for (int j = 0; j < xSize; j++) {
          // 칸 기준 (x axis)
          int realZ = zSize - i - 1;
          int realX = j;

          // Tile placement
          if (playMap[i, j].Equals("S")) {
            // 모래 sand
            GameObject sand = Instantiate(sandPrefab, playGround.transform);
            sand.transform.position = new Vector3(realX, 0, realZ);

            // tilesOnMap mirrors playMap's indices, so ChangeTile can find the object to hide.
            tilesOnMap[i, j] = sand;
          }
          else if (playMap[i, j].Equals("W")) {
            // 물 water
            GameObject water = Instantiate(waterPrefab, playGround.transform);
            water.transform.position = new Vector3(realX, 0, realZ);

            tilesOnMap[i, j] = water;
          }
          else if (playMap[i, j].Equals("B")) {
            // 늪지대 bog
            GameObject bog = Instantiate(bogPrefab, playGround.transform);
            bog.transform.position = new Vector3(realX, 0, realZ);

            tilesOnMap[i, j] = bog;
          }
          else {
            // 평지 grass
            GameObject grass = Instantiate(grassPrefab, playGround.transform);
            grass.transform.position = new Vector3(realX, 0, realZ);

            tilesOnMap[i, j] = grass;

            // Thing Placement
            if (playMap[i, j].Equals("T")) {
              // 나무 trees
              GameObject tree = Instantiate(treesPrefab, playGround.transform);
              tree.transform.position = new Vector3(realX, 0, realZ);

              thingsOnMap[i, j] = tree;
            }
            else if (playMap[i, j].Equals("R")) {
              // 바위 rocks
              GameObject rock = Instantiate(rocksPrefab, playGround.transform);
              rock.transform.position = new Vector3(realX, 0, realZ);

              thingsOnMap[i, j] = rock;
            }
            else if (playMap[i, j].Equals("F")) {
              // 기지 facility
              GameObject facility = Instantiate(facilityPrefab, playGround.transform);
              facility.transform.position = new Vector3(realX, 0, realZ);

              thingsOnMap[i, j] = facility;
            }
            else if (playMap[i, j].Equals("H")) {
              // 포탑 start point @ turret, H for handling
              GameObject turret = Instantiate(turretPrefab, playGround.transform);
              turret.transform.position = new Vector3(realX, 0, realZ);

              thingsOnMap[i, j] = turret;
            }
            else if (playMap[i, j].Equals("X1")) {
              // 포탑 start point @ turret, 횡열
              GameObject turret = Instantiate(turretPrefab, playGround.transform);
              turret.transform.position = new Vector3(realX, 0, realZ);
              // X1 and X2 are turrets turned 90 and 270 degrees about y. H keeps the prefab's own
              // facing.
              turret.transform.rotation = Quaternion.Euler(0, 90, 0);

              thingsOnMap[i, j] = turret;
            }
            else if (playMap[i, j].Equals("X2")) {
              // 포탑 start point @ turret, 종열
              GameObject turret = Instantiate(turretPrefab, playGround.transform);
              turret.transform.position = new Vector3(realX, 0, realZ);
              turret.transform.rotation = Quaternion.Euler(0, 270, 0);

              thingsOnMap[i, j] = turret;
            }
          }

        }
      }

      Debug.Log("[MAP] tiles and things were placed.");
    }

    // 현재 map size를 return
    public int[] GetMapSize() {
        // This returns the live array, so callers' edits change the stored size.
        return mapSize;
    }

    public string[,] GetMap() {
        return playMap;
    }

    /// <summary>
    /// heading is in degrees: 0 is +z, 90 is +x, 180 is -z and 270 is -x. Any other value gives no
    /// offset, so the front cell is the current one. Example: (2, 3) with heading 180 gives (2, 2).
    /// </summary>
    public int[] GetFrontPosition(int currentX, int currentZ, int heading) {
      int frontX = 0;
      int frontZ = 0;
      if (heading == 0) {
        frontZ = 1;
      }
      else if (heading == 90) {
        frontX = 1;
      }
      else if (heading == 180) {
        frontZ = -1;
      }
      else if (heading == 270) {
        frontX = -1;
      }
      return new int[2] {currentX + frontX, currentZ + frontZ};
    }

    // 객체 앞의 "Thing" string return
    public string GetFrontThing(int currentX, int currentZ, int heading) {
        // heading을 기준으로 객체 앞 Tile 출력
        // Front position을 tankIndex로 변환, mapSize를 기준으로 적정 (map 범위 내) 여부 판단
        // 적정 범위에 있으면 playmap[tankIndex[0], tankIndex[1]] 리턴
        int[] frontPos = GetFrontPosition(currentX, currentZ, heading);
        int[] arrayIndex = ConvertPositionToArrayIndex(frontPos);

        int x = arrayIndex[0];
        int z = arrayIndex[1];

        // "N" marks a cell off the map, so callers need not check bounds themselves.
        if (x < 0 || x > mapSize[0] - 1) return "N";
        if (z < 0 || z > mapSize[1] - 1) return "N";

        return playMap[x, z];
    }
    
    // 현재 Tank 위치 "Thing" string return
    public string GetThing(int posX, int posZ) {
        int[] arrayIndex = ConvertPositionToArrayIndex(new int[2] {posX, posZ});

        int x = arrayIndex[0];
        int z = arrayIndex[1];

        if (x < 0 || x > mapSize[0] - 1) return "N";
        if (z < 0 || z > mapSize[1] - 1) return "N";

        return playMap[x, z];  
    }

    // 지정된 위치 map 정보를 return
    public string GetPosition(int posX, int posZ) {
            // z 좌표컨트롤이 즉, 배열의 행 위치
            int z = mapSize[0]-posZ-1; // 배열의 행 위치 zero based.

            // x 좌표는 즉 배열의 열 위치 zero - based
            int x = posX;
            // Unlike the other getters, this one flips coordinates itself (row = mapSize[0] - posZ
            // - 1, column = posX) and does no bounds check.
            Debug.Log("[MAP CONTROL] target: " + playMap[z, x] + "(" + x + ", " + z + ")");
            return playMap[z, x];
    }
    
    // 지정된 위치를 변경 (input posStr -> Unity -> cursor op) currentMap[cur_z, cur_x]
    public void SetPosition (int posX, int posZ, string thing) {
        int[] arrayIndex = ConvertPositionToArrayIndex(new int[2] {posX, posZ});

        // Only the string grid changes; no object is created or hidden.
        playMap[arrayIndex[0], arrayIndex[1]] = thing;
    }

    // (0,0) is set
    public void SetMap(int posX, int posZ, string thing) {
        int[] arrayIndex = ConvertPositionToArrayIndex(new int[2] {posX, posZ});

        playMap[arrayIndex[0], arrayIndex[1]] = thing;
    }

    // tile에 "Thing, water only" 바꾸기
    public void ChangeTile(int posX, int posZ, string thing) {
        int[] arrayIndex = ConvertPositionToArrayIndex(new int[2] {posX, posZ});
        int x = arrayIndex[0];
        int z = arrayIndex[1];

        // Only "W" is handled. Any other value leaves both the map and the objects untouched.
        if (thing.Equals("W")) {
          tilesOnMap[x, z].SetActive(false);

          // This tile is created without playGround as its parent, unlike the tiles from
          // PlaceTilesAndThigs.
          GameObject water = Instantiate(waterPrefab);
          water.transform.position = new Vector3(posX, 0, posZ);

          tilesOnMap[x, z] = water;
          playMap[x, z] = "W";
        }
    }

    // Battle mode
    public void SetTank(string name) {

    }

    /// <summary>
    /// Holds the single pending removal, with -1 meaning none. A second call within the delay
    /// overwrites it, so only the later cell's object gets hidden.
    /// </summary>
    int[] toRemoveIndex = new int[2] {-1, -1};
    public void RemoveThing(int posX, int posZ) {
      int[] arrayIndex = ConvertPositionToArrayIndex(new int[2] {posX, posZ});
      if (thingsOnMap[arrayIndex[0], arrayIndex[1]] != null) {
        // 지워야 할 대상이 맵 상에 'Thing' 으로서 존재한다면,
        // RemoveThing 맵 이벤트 시작
        toRemoveIndex[0] = arrayIndex[0];
        toRemoveIndex[1] = arrayIndex[1];

        // 맵 정보를 Water, Grass로 바로 바꾸고,
        playMap[arrayIndex[0], arrayIndex[1]] = "G";
        // Invoke by name calls the parameterless overload below.
        Invoke("RemoveThing", 1.0f);

      }
    }

    public void RemoveThing() {
      // indexer를 기준으로 gameObject 지우기
      if (toRemoveIndex[0] > -1) {
        // The object is hidden, not destroyed, and thingsOnMap still references it.
        thingsOnMap[toRemoveIndex[0], toRemoveIndex[1]].SetActive(false);
        toRemoveIndex[0] = -1;
        toRemoveIndex[1] = -1;
      }
    }




    // utility functions
    // {x, z} return {row, col}
    public int[] ConvertPositionToArrayIndex(int[] position) {
        // Example: with mapSize {5, 5}, position {1, 0} gives {4, 1}. The row count is taken from
        // mapSize[0].
        int x = position[0];
        int row = mapSize[0] - position[1] - 1;
        return new int[2] {row, x};
    }

    // {row, col} return {x, z}
    public int[] ConvertArrayIndexToPosition(int[] arrayIndex) {
        int x = arrayIndex[1];
        int z = mapSize[0] - arrayIndex[0] - 1;
        return new int[2] {x, z};
    }
}
