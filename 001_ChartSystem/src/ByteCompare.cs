/*
 * On start, reads two files byte by byte in step and logs every position where their bytes differ.
 * It also copies the first file's bytes into a file with the same name in the current working
 * directory, then logs how many byte pairs were compared.
 */
using UnityEngine;
using System.IO;

public class ByteCompare : MonoBehaviour
{

    public string path1;
    public string path2;
    // Start is called before the first frame update
    void Start()
    {
        BinaryReader br1 = new BinaryReader(File.Open(path1, FileMode.Open));
        BinaryReader br2 = new BinaryReader(File.Open(path2, FileMode.Open));

        if (!System.IO.File.Exists(new FileInfo(path1).Name))
        {
            FileStream fs = File.Create(new FileInfo(path1).Name);
            fs.Close();
        }

        BinaryWriter bw = new BinaryWriter(File.Open(new FileInfo(path1).Name, FileMode.Create));

        byte b1;
        byte b2;
        long i = 0;
        try
        {
            // The loop has no exit condition. It ends when either reader reaches end of stream and
            // ReadByte throws, which the empty catch absorbs, so i counts only the pairs read from
            // both files.
            while (true)
            {
                b1 = br1.ReadByte();
                b2 = br2.ReadByte();

                bw.Write(b1);

                if (b1 != b2)
                {
                    Debug.Log("Error : " + b1 + " != " + b2);
                }

                i++;
            }
        }
        catch (System.Exception)
        {
        }
        Debug.Log("End (" + i + ")");
        bw.Close();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
