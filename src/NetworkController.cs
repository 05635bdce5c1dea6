using System;
using System.Text;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// <summary>
/// State carried through one asynchronous receive: the buffer, its length and the socket it belongs
/// to.
/// </summary>
public class AsyncObject
{
    public Byte[] buffer; // 데이터 버퍼
    public Socket workingSocket;  // 서버에 연결된 소켓 통신 객체
    public int bufferSize; // 한 번에 읽을 수 있는 최대의 크기

    public AsyncObject(int size)
    {
        bufferSize = size;
        buffer = new Byte[bufferSize];
    }

    /// <summary>
    /// Zeroes the whole buffer so bytes from a longer earlier read cannot show up after a shorter
    /// one.
    /// </summary>
    public void ClearBuffer()
    {
        Array.Clear(buffer, 0, bufferSize);
    }
}

public class NetworkController : MonoBehaviour
{
    private string UNIQUE_NAME = "NETWORK";

    /// <summary>
    /// Fixed TCP port; every player program must connect to this same number.
    /// </summary>
    private const int PORT = 8747; //접속할 PORT 번호
    private Socket mainSock; // 서버 대기 소켓

    // 서버에 접속중인 클라이언트소켓
    private Dictionary<int, Socket> connectedClients = new Dictionary<int, Socket>();

    /// <summary>
    /// Grows by one per accepted connection, so the first client is key 0, the second key 1. Only a
    /// client that leaves the battle lobby before joining gives its number back.
    /// </summary>
    private int clientNo = 0; // 접속 클라이언트 구분을 위한 index 번호
    private int maxClients; // 서버에서 접속을 허용할 최대 클라이언트 수

    // 해당 객체의 시작과 동시에 DDOL으로 해당 오브젝트를 유지
    private void Awake()
    {
        Debug.Log("[" + UNIQUE_NAME + "] Awaken");
        // BattleScene으로 로드될 때 파괴되기 않도록 DDOL로 생성
        DontDestroyOnLoad(this);

    }

    /// <summary>
    /// Throws KeyNotFoundException when no client was accepted under that number.
    /// </summary>
    public Socket GetCilent(int clientNo)
    {
        return connectedClients[clientNo];
    }

    // 서버 소켓을 오픈하는 함수
    public void OpenMainSocket(int numOfClients)
    {
        Debug.Log("[" + UNIQUE_NAME + "] Opening main socket...");
        maxClients = numOfClients;

        try
        {
            //주소체계(AddressFamily)와 소켓타입, 프로토콜
            mainSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // 모든 Ip주소에서 접속 대기
            // IPEndPoint는 IP주소와 포트를 지니는 클래스
            IPEndPoint ipep = new IPEndPoint(IPAddress.Any, PORT);

            // 서버소켓에 Ip주소와 포트번호 입력
            mainSock.Bind(ipep);

            //클라이언트의 접속을 받기 위한 준비 단계.
            //onnectedClients의 배열 개수를 제한하기 위해 해당 변수에 self.maxClients 인자로 넘어온 클라이언트 개수를 할당
            mainSock.Listen(numOfClients);

            //WaitingForConnection 함수로 Listen상태의 소켓으로 클라이언트의 접속을 대기
            WaitingForConnection();

            //로그 파일에 쓰기
            GameManager.manager.WriteLog("INFO", "socket opened");
            Debug.Log("[" + UNIQUE_NAME + "] Main socket is opened.");

        }
        catch (Exception e)
        {
            Debug.Log("[" + UNIQUE_NAME + "] Main socket is failed to open.");
            GameManager.manager.WriteLog("ERROR", "socket open failed." + e.ToString());
        }
    } // end OpenMainSocket

    // 클라이언트의 접속을 대기하는 함수
    public void WaitingForConnection()
    {
        //비동기 방식으로 소켓에 클라이언트의 접속을 받음.
        mainSock.BeginAccept(new AsyncCallback(AcceptClient), null);
        Debug.Log("[" + UNIQUE_NAME + "] Wainting for new connection...");
    } // end WaitingForConnection

    // 클라이언트의 접속을 받아 들이는 비동기 방식의 함수
    // 연결 요청을 수락하고 새로운 소켓 객체 생성
    public void AcceptClient(IAsyncResult ar)
    {
        // EndAccept 메소드를 호출하지 않으면, 해당 서버는 연결된 클라이언트의 Client 객체를 얻지 못함.
        // 새로운 연결에 대한 소켓을 생성
        Socket newClient = mainSock.EndAccept(ar);

        // connectedClients에 연결에 대한 소켓 추가
        connectedClients.Add(clientNo, newClient);
        GameManager.manager.SetConnectingClient(clientNo);
        GameManager.manager.WriteLog("INFO", string.Format("client connected. {0}, {1}", clientNo, connectedClients.Count));
        // 서버 UI에 접속 알림
        Debug.Log(string.Format("[{0}] New client has been connected as Index {1}. (total clients: {2})", UNIQUE_NAME, clientNo, connectedClients.Count));

        // Incremented after the add and log, so both of those report the number just assigned.
        ++clientNo;

        // Clients accepted in any other mode get no receive started here.
        if (GameManager.manager.GetMode() == MODE.BATTLE)
        {
            ReceiveFromClient(newClient);
        }
    }

    // 클라이언트에게 데이터를 수신을 받기 위한 함수
    public void ReceiveFromClient(Socket socket)
    {
        // At most 1024 bytes arrive per callback; a longer message is split across reads and a
        // message may also end mid-read.
        AsyncObject obj = new AsyncObject(1024); // Buffer 크기만을 선언한 AsyncObject-Buffer 객체가 Size크기로 생성

        obj.workingSocket = socket;// 연결된 클라이언트 소켓 정보를 할당

        //오버랩 I/O 모델이 구현된 함수:클라이언트에서 데이터를 받아옴. 
        socket.BeginReceive(obj.buffer, 0, obj.bufferSize, SocketFlags.None, new AsyncCallback(DataReceived), obj); // 비동기 방식으로 클라이언트의 데이터를 받음
    }//end ReceiveFromClient

    // ReceiveData 함수로 인해 클라이언트 연결 소켓으로 데이터를 수신하면, 데이터를 받아옴.
    private void DataReceived(IAsyncResult ar)
    {
        // ObjectState(=AsyncObject)에 접근하기 위해 캐스팅
        AsyncObject obj = (AsyncObject)ar.AsyncState;

        // 상대방으로 부터 수신된 패킷의 바이트 수를 확인
        int receiveDataSize = 0;
        try
        {
            receiveDataSize = obj.workingSocket.EndReceive(ar);
        }
        catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
        {
            Debug.Log(e);
        }

        // A client that closes before joining frees its number, so the next join still gets the
        // socket with its own number, and the lobby waits for another connection.
        if (receiveDataSize == 0)
        {
            connectedClients.Remove(--clientNo);
            obj.workingSocket.Close();
            WaitingForConnection();
            return;
        }

        // 패킷의 정보를 확인
        // 수신한 데이타 Size만큼 배열 생성 
        byte[] readData = new byte[receiveDataSize];

        // 실제 데이타를 복사 AsyncResult내부 버퍼에서 추출해낸 데이타를 새로운 버퍼에 복사
        Array.Copy(obj.buffer, readData, receiveDataSize);

        // A multi-byte UTF-8 character cut at the read boundary decodes as a replacement
        // character.
        string data = Encoding.UTF8.GetString(readData);
        obj.ClearBuffer();
        GameManager.manager.SetCommand(data);
        // The command is stored before the flag is raised, so a reader that sees the flag finds
        // the text already set.
        GameManager.manager.SetIsCommand(true);
    }//end DataReceived

    // 모든 클라이언트 소켓과 서버 소켓을 닫는 함수
    public  void CloseConnection()
    {
        try // 서버 소켓을 닫음
        {
            mainSock.Close();
            mainSock.Dispose();
            GameManager.manager.WriteLog("INFO", "socket closed.");
            Debug.Log("[" + UNIQUE_NAME + "] Main socketet has been closed.");
        }
        catch (Exception e) // 서버 소켓을 닫을 수 없음.
        {
            Debug.Log("[" + UNIQUE_NAME + "] Main socketet is failed to close.");
            Debug.Log(e);
        }

        // 연결된 모든 클라이언트 소켓을 닫음
        foreach (KeyValuePair<int, Socket> client in connectedClients)
        {

            client.Value.Close();
            client.Value.Dispose();
            Debug.Log(string.Format("[{0}] Client connection closed.(Index {1})", UNIQUE_NAME, client.Key));
        } // end foreach

        connectedClients.Clear();

    } // end CloseConnection

    void OnDestroy()
    {
        CloseConnection();
    }
} // class Network Controller
