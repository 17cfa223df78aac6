// Small working replacement for the outside Windows tool d88tool.exe, with only the calls that
// MGOPN's batch files make, doing the real work on the D88 image of a PC-6001 Disk BASIC disk:
//   d88tool.exe IMAGE -1dbas | -1ddbas     (re)create IMAGE as a formatted 1D or 1DD BASIC disk
//   d88tool.exe IMAGE FILE -bin ADDR       write FILE as a machine-language file loading at ADDR
//   d88tool.exe IMAGE FILE -asc            write FILE as an ASCII file
// Each prints one line; on failure it prints why, leaves the image as it was and exits with 1.
using System;
using System.IO;
using System.Text;

namespace D88Tool
{
  static class Program
  {
    const int HeaderSize = 0x2B0;
    const int SectorsPerTrack = 16;
    const int SectorSize = 256;
    const int SystemTrack = 18;
    const int ClusterSectors = 8;

    static int Main(string[] args)
    {
      try
      {
        if (args.Length == 2 && (args[1] == "-1dbas" || args[1] == "-1ddbas"))
        {
          int tracks = (args[1] == "-1dbas") ? 40 : 80;
          File.WriteAllBytes(args[0], Format(tracks));
          Console.WriteLine(args[0] + ": formatted as a " + ((tracks == 40) ? "1D" : "1DD") + " BASIC disk");
          return 0;
        }
        byte attribute;
        byte[] data;
        if (args.Length == 4 && args[2] == "-bin")
        {
          byte[] body = File.ReadAllBytes(args[1]);
          int load = args[3].StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt16(args[3].Substring(2), 16) : ushort.Parse(args[3]);
          int end = (load + body.Length - 1) & 0xFFFF;
          data = new byte[body.Length + 4];
          data[0] = (byte)load;
          data[1] = (byte)(load >> 8);
          data[2] = (byte)end;
          data[3] = (byte)(end >> 8);
          body.CopyTo(data, 4);
          attribute = 0x01;
        }
        else if (args.Length == 3 && args[2] == "-asc")
        {
          byte[] body = File.ReadAllBytes(args[1]);
          data = new byte[body.Length + 1];
          body.CopyTo(data, 0);
          data[body.Length] = 0x1A;
          attribute = 0x80;
        }
        else
        {
          throw new ArgumentException("unknown option: " + string.Join(" ", args));
        }
        if (!File.Exists(args[0]))
        {
          throw new FileNotFoundException("image not found: " + args[0]);
        }
        byte[] image = File.ReadAllBytes(args[0]);
        int clusters = WriteFile(image, Path.GetFileName(args[1]), attribute, data);
        File.WriteAllBytes(args[0], image);
        Console.WriteLine(args[0] + ": wrote " + Path.GetFileName(args[1]) + " (" + data.Length + " bytes, " + clusters + " clusters)");
        return 0;
      }
      catch (Exception e)
      {
        Console.WriteLine("d88tool: " + e.Message);
        return 1;
      }
    }

    /// <summary>A fresh image: every sector of every track, data 0xFF, and the FAT copies set.</summary>
    static byte[] Format(int tracks)
    {
      int trackSize = SectorsPerTrack * (16 + SectorSize);
      byte[] image = new byte[HeaderSize + tracks * trackSize];
      image[0x1B] = (byte)((tracks == 40) ? 0x30 : 0x40);
      PutWord(image, 0x1C, image.Length, 4);
      for (int t = 0; t < tracks; t++)
      {
        PutWord(image, 0x20 + 4 * t, HeaderSize + t * trackSize, 4);
        for (int r = 1; r <= SectorsPerTrack; r++)
        {
          int pos = HeaderSize + t * trackSize + (r - 1) * (16 + SectorSize);
          image[pos] = (byte)t;
          image[pos + 2] = (byte)r;
          image[pos + 3] = 1;
          PutWord(image, pos + 4, SectorsPerTrack, 2);
          PutWord(image, pos + 14, SectorSize, 2);
          for (int i = 0; i < SectorSize; i++)
          {
            image[pos + 16 + i] = 0xFF;
          }
        }
      }
      byte[] fat = new byte[SectorSize];
      for (int c = 0; c < SectorSize; c++)
      {
        fat[c] = (byte)((c == SystemTrack * 2 || c == SystemTrack * 2 + 1 || c >= tracks * 2) ? 0xFE : 0xFF);
      }
      PutFat(image, fat);
      return image;
    }

    /// <summary>Writes data as the named file, replacing one of that name; returns its cluster count.</summary>
    static int WriteFile(byte[] image, string fileName, byte attribute, byte[] data)
    {
      Encoding sjis = Encoding.GetEncoding("shift_jis");
      byte[] baseName = sjis.GetBytes(Path.GetFileNameWithoutExtension(fileName));
      byte[] extension = sjis.GetBytes(Path.GetExtension(fileName).TrimStart('.'));
      if (baseName.Length > 6 || extension.Length > 3)
      {
        throw new ArgumentException("name longer than 6.3: " + fileName);
      }
      byte[] name = sjis.GetBytes("         ");
      baseName.CopyTo(name, 0);
      extension.CopyTo(name, 6);

      byte[] fat = new byte[SectorSize];
      Array.Copy(image, Sector(image, SystemTrack, 14), fat, 0, SectorSize);
      int entry = -1;
      int free = -1;
      for (int k = 0; k < 12 * 16; k++)
      {
        int pos = Sector(image, SystemTrack, 1 + k / 16) + (k % 16) * 16;
        bool same = image[pos] != 0xFF;
        for (int i = 0; i < name.Length; i++)
        {
          same &= image[pos + i] == name[i];
        }
        if (same)
        {
          // The old file's clusters are freed before the new one is placed.
          for (int c = image[pos + 10]; c < 0xC0; )
          {
            int next = fat[c];
            fat[c] = 0xFF;
            c = next;
          }
          entry = pos;
          break;
        }
        if (free < 0 && image[pos] == 0xFF)
        {
          free = pos;
        }
      }
      entry = (entry < 0) ? free : entry;
      if (entry < 0)
      {
        throw new IOException("directory full");
      }

      int needed = (data.Length + ClusterSectors * SectorSize - 1) / (ClusterSectors * SectorSize);
      int[] chain = new int[needed];
      int found = 0;
      for (int c = 0; c < SectorSize && found < needed; c++)
      {
        if (fat[c] == 0xFF)
        {
          chain[found++] = c;
        }
      }
      if (found < needed)
      {
        throw new IOException("disk full");
      }
      for (int n = 0; n < needed; n++)
      {
        int c = chain[n];
        for (int s = 0; s < ClusterSectors; s++)
        {
          int from = (n * ClusterSectors + s) * SectorSize;
          if (from < data.Length)
          {
            Array.Copy(data, from, image, Sector(image, c / 2, (c % 2) * ClusterSectors + 1 + s), Math.Min(SectorSize, data.Length - from));
          }
        }
        int lastSectors = (data.Length - n * ClusterSectors * SectorSize + SectorSize - 1) / SectorSize;
        fat[c] = (byte)((n + 1 < needed) ? chain[n + 1] : 0xC0 + lastSectors);
      }
      name.CopyTo(image, entry);
      image[entry + 9] = attribute;
      image[entry + 10] = (byte)chain[0];
      for (int i = 11; i < 16; i++)
      {
        image[entry + i] = 0xFF;
      }
      PutFat(image, fat);
      return needed;
    }

    /// <summary>The offset of the data of sector R of a track, found through the track table.</summary>
    static int Sector(byte[] image, int track, int r)
    {
      int pos = BitConverter.ToInt32(image, 0x20 + 4 * track);
      if (pos == 0)
      {
        throw new IOException("no track " + track + " on the image");
      }
      for (int n = BitConverter.ToUInt16(image, pos + 4); n > 0; n--)
      {
        if (image[pos + 2] == r)
        {
          return pos + 16;
        }
        pos += 16 + BitConverter.ToUInt16(image, pos + 14);
      }
      throw new IOException("no sector " + r + " on track " + track);
    }

    static void PutFat(byte[] image, byte[] fat)
    {
      for (int r = 14; r <= 16; r++)
      {
        fat.CopyTo(image, Sector(image, SystemTrack, r));
      }
    }

    static void PutWord(byte[] image, int pos, int value, int bytes)
    {
      for (int i = 0; i < bytes; i++)
      {
        image[pos + i] = (byte)(value >> (8 * i));
      }
    }
  }
}
