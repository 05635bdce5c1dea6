/*
 * On enable, checks whether the Windows firewall lists an inbound dynamic rule for port 8747 and
 * logs the answer. Commands run through a cmd session with redirected input and output, and its
 * whole output is read back as text.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class InitController : MonoBehaviour
{
    public GameObject consoleArea;


    void OnEnable()
    {
        Debug.Log(CheckFirewall());
    }


    // 파이어월 확인
    private bool CheckFirewall()
    {
        // 명령 구성
        string thisCommand = "netsh advfirewall firewall show rule name=all dir=in type=dynamic | findstr 8747";

        // 명령 실행
        string result = RunProcess(thisCommand);
        Debug.Log(result);

        // 결과 확인
        string[] results = result.Split('\n');
        foreach (string thisResult in results)
        {
            // Requiring LocalPort as well as 8747 skips other output lines that merely mention the
            // number.
            if (thisResult.Contains("LocalPort") && thisResult.Contains("8747"))
            {
                return true;
            }
        }
        return false;
    }


    // 파이어월 설정
    private bool AddFirewallRule()
    {
        // 명령어
        string command = "netsh advfirewall firewall add rule name=\"Battle_TORBEMEX\" protocol=TCP dir=in localport=8747 action=allow";

        string result = RunProcess(command);
        string[] results = result.Split('\n');
        // Each line of netsh output is logged separately.
        foreach (string thisResult in results)
        {
            Debug.Log(thisResult);
        }

        return false;
    }


    // 윈도우 명령어 처리
    private string RunProcess(string command)
    {
        using (Process cmd = new Process())
        {
            cmd.StartInfo.UseShellExecute = false;
            cmd.StartInfo.RedirectStandardInput = true;
            cmd.StartInfo.RedirectStandardOutput = true;
            cmd.StartInfo.FileName = "cmd";
            cmd.Start();

            // Writing exit after the command makes cmd end, so ReadToEnd can return. Output is
            // read before WaitForExit so a full output buffer cannot stall the child process.
            cmd.StandardInput.WriteLine(command);
            cmd.StandardInput.WriteLine("exit");
            cmd.StandardInput.Flush();

            string result = cmd.StandardOutput.ReadToEnd();
            cmd.WaitForExit();
            return result;
        }
    }
}
