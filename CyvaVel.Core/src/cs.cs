/*
 * Static helpers with no shared state: reflection property reads, null-safe strings, comma-joined
 * ids, lazy recursive file listing, byte-size text, a regex whitelist for expressions, image
 * checks and JPEG thumbnails. The one-argument GetFilesRecursive delegates to the pattern
 * overload. MakeThumbImg reads bytes through GetPictureData and finds the JPEG encoder through
 * getImageCoderInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Collections;

using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.IO;

namespace CyvaVel.Core
{
    public static class cs
    {
        /// <summary>
        /// If no public property has that exact name, GetProperty returns null and GetValue then
        /// throws NullReferenceException.
        /// </summary>
        public static object GetPropValue(this object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        } 

        public static string NullToString(this object Value)
        {
            if (Value != null)
            {
                return Value.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// For {3, 5} the loop builds ",3,5" before mtrim, and an empty sequence returns "" early.
        /// The sequence is enumerated twice, once by Count() and once by the loop.
        /// </summary>
        public static string MakeIds(IEnumerable<int> list)
        {
            string ids = "";
            if(list.Count()==0)
            {
                return "";
            }
            foreach (int i in list)
            {               
                ids += "," + i.ToString();               
            }
            return ids.mtrim();
        }

            #region 递归取文件夹下的文件
        public static IEnumerable<FileInfo> GetFilesRecursive(this DirectoryInfo dirInfo)
        {
            return dirInfo.GetFilesRecursive("*.*");
        }
        /// <summary>
        /// Depth-first and lazy: files in subdirectories come before the directory's own files, and
        /// disk reads and their exceptions happen only as the caller iterates.
        /// </summary>
        public static IEnumerable<FileInfo> GetFilesRecursive(this DirectoryInfo dirInfo, string searchPattern)
        {
            foreach (var subDirInfo in dirInfo.GetDirectories())
            {
                foreach (var fileInfo in subDirInfo.GetFilesRecursive(searchPattern))
                {
                    yield return fileInfo;
                }
            }

            foreach (var fileInfo in dirInfo.GetFiles(searchPattern))
            {
                yield return fileInfo;
            }
        }
        #endregion

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit is GB, then shows up to two
        /// decimals in the current culture. For example, 1536 gives "1.5 KB" and 5,000,000,000,000
        /// gives "4656.61 GB".
        /// </summary>
        public static string fileZise(double len)
        {
            string[] sizes = { "B", "KB", "MB", "GB" };
            int order = 0;
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                
                len = len / 1024;
            }  
            string result = String.Format("{0:0.##} {1}", len, sizes[order]);
            return result;
        }

        /// <summary>
        /// 判断文件是不是图片
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>是true,不是false</returns>
        public static bool CheckImg(string fileName)
        {
            bool result = false;
            string extension = Path.GetExtension(fileName).ToLower();
            Regex reg = new Regex(@"\.(jpg|jpeg|png|gif|bmp)$", RegexOptions.IgnoreCase);
            // Names without an image extension return false without the file being opened.
            if (!reg.IsMatch(fileName))
            {
                return false;
            }
            // The content must also decode as JPEG, BMP, GIF or PNG. A decodable file of another
            // format returns false, and an undecodable one throws.
            using (Image image = Image.FromFile(fileName))
            {
                if (image.RawFormat.Equals(ImageFormat.Jpeg) ||
                    image.RawFormat.Equals(ImageFormat.Bmp) ||
                    image.RawFormat.Equals(ImageFormat.Gif) ||
                    image.RawFormat.Equals(ImageFormat.Png))
                {
                    result = true;
                }
            }
            return result;
        }


        /// <summary>
        /// Matches MimeType exactly and returns null when no installed encoder matches.
        /// </summary>
        private static ImageCodecInfo getImageCoderInfo(string ImageCoderType)//获取编码类型信息
        {
            ImageCodecInfo[] CoderEncoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo CI in CoderEncoders)
            {
                if (CI.MimeType.Equals(ImageCoderType))
                    return CI;
            }
            return null;
        } 

        /// <summary>
        /// 禁止用户指定表达式中出现非法的字符[参加MSDN：Regular Expression Language Elements]
        /// </summary>
        public static bool IllegalExpression(string s)
        {
            // True only when the whole string is a run of the listed tokens, such as sum, case,
            // operators, brackets, digits, spaces and names like a1 or i12. For example,
            // "sum(a1)+2" passes, while "select" and "" fail.
            return Regex.IsMatch(s, @"^(ufn_RegexMatchNumberic|dbo|decimal|floatSET|intSET|Convert|([ifdga]\d+)|sum|avg|max|min|\/|\*|\+|-|\.|,|\(|\[|\]|\)|\d+|\s|\d+(\.\d+)?|case|when|in|then|else|end|as|isnull)+$", RegexOptions.IgnoreCase);
        }


        /// <summary>
        /// Sizes the array from the file length and fills it in one Read call.
        /// </summary>
        public static byte[] GetPictureData(string imagepath)//根据图片路径返回图片的字节流
        {
            FileStream fs = new FileStream(imagepath, FileMode.Open);
            byte[] byteData = new byte[fs.Length];
            fs.Read(byteData, 0, byteData.Length);
            fs.Close();
            return byteData;
        }


        /// <summary>
        /// 将图片等比例缩小，并生成缩略图
        /// </summary>
        /// <param name="file">原图片路径</param>
        /// <param name="width">缩略图宽度</param>
        public static void MakeThumbImg( string file, int width)
        {
            Regex r = new Regex(@"[^\\\/]+\.(jpg|jpeg|png|gif|bmp)", RegexOptions.IgnoreCase);
            // Decoding from memory means the source file is already closed before the Bitmap is
            // built.
            using (MemoryStream ms = new MemoryStream(GetPictureData(file)))
            {
                string path = string.Empty;

                path = Path.GetDirectoryName(file); //原图路径
                // Thumbnails go to a subfolder named by the width, e.g. C:\img\200\.
                path = path + "\\" + width.ToString() + "\\";
               if (!Directory.Exists(path))
               {
                   Directory.CreateDirectory(path);
               }

               Bitmap ba = new Bitmap(ms);
                // Keeps the aspect ratio in integer math, multiplying first: 800x600 at width 200
                // gives 600*200/800 = 150.
                int height = ba.Height * width / ba.Width;
                Bitmap b = new Bitmap(width, height);  //新图
                Graphics g = Graphics.FromImage(b);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.DrawImage(ba, 0, 0, width, height);
                ImageCodecInfo ici = null;
                System.Drawing.Imaging.Encoder ie = null;
                EncoderParameter ep = null;
                EncoderParameters eps = null;
                ici = getImageCoderInfo("image/jpeg"); //文件类型

                ie = System.Drawing.Imaging.Encoder.Quality; //质量
                eps = new EncoderParameters();

                ep = new EncoderParameter(ie, 90L);
                eps.Param[0] = ep;
                // The file name comes from regex r, e.g. a.png, but the data is written with the
                // JPEG encoder at quality 90.
                b.Save( Path.Combine(path, r.Match(file).Value), ici, eps);
  

                b.Dispose();
                ba.Dispose();
                ep.Dispose();
                eps.Dispose();
            }
          
        }

    }
}
