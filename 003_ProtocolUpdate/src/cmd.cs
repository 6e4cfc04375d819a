/*
 * Runs one shell command by starting a fresh hidden cmd.exe with redirected streams, typing the
 * command and then "exit" into its input, and waiting for the shell to end. Output and error are
 * read asynchronously with no handlers attached, and execBat reports true whatever the command
 * did.
 */
using System;
using System.Diagnostics;

public class CMD
{
    private Process m_p;

    public void init()
    {
        ProcessStartInfo info = new ProcessStartInfo();
        info.FileName = "cmd.exe";
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.UseShellExecute = false;
        info.CreateNoWindow = true;
        info.Arguments = info.WorkingDirectory;
        info.RedirectStandardError = true;
        m_p = Process.Start(info);
        m_p.BeginOutputReadLine();
        m_p.BeginErrorReadLine();
    }

    /// <summary>
    /// init runs on every call, so each command gets its own shell process, which exit closes
    /// before returning.
    /// </summary>
    public bool execBat(string cmdLine)
    {
        init();
        try
        {
            m_p.StandardInput.WriteLine();
            m_p.StandardInput.WriteLine(cmdLine);
            m_p.StandardInput.WriteLine();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
        }
        m_p.StandardInput.WriteLine();
        exit();
        return true;
    }

    public void exit()
    {
        m_p.StandardInput.WriteLine("exit");
        m_p.WaitForExit();
        m_p.Close();
    }
}
