/*
 * Wraps an XNA storage container opened from GameManager.Instance's storage device, either by
 * blocking until it opens or by finishing later through CompleteOpen. The file methods go straight
 * to the inner container, so they need State to be Opened first, and Close disposes that
 * container.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;

public sealed partial class SaveContainer
{
    public ContainerState State;
    private IAsyncResult openResult;
    private StorageContainer container;
    public string FolderPath = string.Empty;

    public SaveContainer(string folderPath, bool waitForOpen)
    {
        // The open starts at once using CreditsTitle as the container name, and it needs
        // GameManager.Instance and its StorageDevice to be set.
        openResult = GameManager.Instance.StorageDevice.BeginOpenContainer(CreditsText.CreditsTitle, null, null);
        if (waitForOpen)
        {
            openResult.AsyncWaitHandle.WaitOne();
            container = GameManager.Instance.StorageDevice.EndOpenContainer(openResult);
            openResult = null;
            State = ContainerState.Opened;
        }
        else
        {
            State = ContainerState.Opening;
        }
        FolderPath = folderPath;
    }

    public void CompleteOpen()
    {
        // Does nothing until the asynchronous open has completed, so callers poll it until State
        // becomes Opened.
        if (State == ContainerState.Opening && openResult.IsCompleted)
        {
            container = GameManager.Instance.StorageDevice.EndOpenContainer(openResult);
            State = ContainerState.Opened;
        }
    }

    public bool FileExists(string path)
    {
        return container.FileExists(path);
    }

    public Stream OpenFile(string path, FileMode mode)
    {
        return container.OpenFile(path, mode);
    }

    public Stream CreateFile(string path)
    {
        return container.CreateFile(path);
    }

    /// <summary>
    /// Copies text line by line. ReadLine strips line endings and WriteLine adds its own, so line
    /// endings are normalized and the output ends with a newline.
    /// </summary>
    public void CopyFile(string sourcePath, string destinationPath)
    {
        Stream source = container.OpenFile(sourcePath, FileMode.Open);
        Stream destination = container.CreateFile(destinationPath);
        using (StreamWriter writer = new StreamWriter(destination))
        {
            using (StreamReader reader = new StreamReader(source))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    writer.WriteLine(line);
                }
            }
        }
        source.Close();
        destination.Close();
    }

    public void DeleteFile(string path)
    {
        container.DeleteFile(path);
    }

    public void Close()
    {
        container.Dispose();
    }
}
