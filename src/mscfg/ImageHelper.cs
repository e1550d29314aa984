/*
 * Resizes images on disk and writes them as JPEG. CutForCustom produces an image of exactly
 * maxWidth by maxHeight: a larger source is first cropped around its centre to the target aspect
 * ratio and then scaled, while a source already within both limits is re-encoded at its own size.
 * ZoomAuto instead scales proportionally to fit inside a box, leaves smaller images at their size,
 * and can stamp a text watermark and a half-transparent image watermark before saving. Both load
 * the source with Image.FromFile and release their bitmaps and graphics objects after saving.
 */
using System;
using System.Text;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;

namespace mscfg
{
    public class ImageHelper
    {
        /// <summary>
        /// quality is passed to the JPEG encoder as its Quality parameter.
        /// </summary>
        public static void CutForCustom(string sourFilePath, string savePath, int maxWidth, int maxHeight, int quality)
        {
            Image sourceImage = Image.FromFile(sourFilePath);
            EncoderParameters parm = new EncoderParameters();
            parm.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

            //获取图像编码解码器的所有相关信息   
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            // Stays null if no encoder reports image/jpeg; when several do, the last one found
            // wins.
            ImageCodecInfo ici = null;

            //找到jpg类型对应的编码解码信息
            foreach (ImageCodecInfo encoder in encoders)
            {
                if (encoder.MimeType == "image/jpeg")
                    ici = encoder;
            }

            //如果原尺寸子小于要生成的就不处理了
            if (sourceImage.Width <= maxWidth && sourceImage.Height <= maxHeight)
            {
                // A source within both limits is only re-encoded, never enlarged.
                sourceImage.Save(savePath, ici, parm);
            }
            else
            {
                //设置裁屏的长宽比为用户预先的高宽比
                double bili = (double)maxWidth / (double)maxHeight;

                //原图的实际长宽比
                double bilinow = (double)sourceImage.Width / (double)sourceImage.Height;

                //如果预先长宽比等于了现在的长宽比则直接压缩生成，否则先cut生成新的格式的图片，再压缩。
                if (bili == bilinow)
                {
                    // An exact ratio match needs no crop. Example: 1600x1200 into 800x600 gives
                    // 4/3 on both sides and is scaled directly; ratios that differ only in their
                    // last bits take the crop branch.
                    Bitmap b = new Bitmap(maxWidth, maxHeight);
                    //新建一个画板   
                    Graphics g = Graphics.FromImage(b);

                    //设置高质量插值法
                    g.InterpolationMode = InterpolationMode.High;

                    //设置高质量,低速度呈现平滑程度   
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    //清空画布并以白色背景色填充   
                    g.Clear(Color.White);

                    //在指定位置并且按指定大小绘制原图片的指定部分
                    g.DrawImage(sourceImage, new Rectangle(0, 0, maxWidth, maxHeight), new Rectangle(0, 0, sourceImage.Width, sourceImage.Height), GraphicsUnit.Pixel);
                    b.Save(savePath, ici, parm);
                    g.Dispose();
                    b.Dispose();

                }
                else
                {
                    //先生成cut格式的图片
                    Image cropped = null;
                    Graphics g = null;
                    Rectangle from = new Rectangle(0, 0, 0, 0);
                    Rectangle to = new Rectangle(0, 0, 0, 0);

                    // The target is wider than the source, so the full width is kept and a centred
                    // band of height width/bili is cut. Example: source 1000x1000, target 400x200
                    // (bili 2) gives a 1000x500 crop starting at y 250.
                    if (bili > bilinow)
                    {
                        cropped = new Bitmap(sourceImage.Width, (int)Math.Floor(sourceImage.Width / bili));
                        g = Graphics.FromImage(cropped);
                        from.X = 0;
                        from.Y = (int)Math.Floor(((double)sourceImage.Height - (double)sourceImage.Width / bili) / 2);
                        from.Width = sourceImage.Width;
                        from.Height = (int)Math.Floor(sourceImage.Width / bili);

                        to.X = 0;
                        to.Y = 0;
                        to.Width = sourceImage.Width;
                        to.Height = (int)Math.Floor(sourceImage.Width / bili);
                    }
                    else
                    {
                        // The target is narrower than the source, so the full height is kept and a
                        // centred band of width height*bili is cut. Example: source 1200x600,
                        // target 300x300 (bili 1) gives a 600x600 crop starting at x 300.
                        cropped = new Bitmap((int)Math.Floor(sourceImage.Height * bili), sourceImage.Height);
                        g = Graphics.FromImage(cropped);
                        from.X = (int)Math.Floor(((double)sourceImage.Width - (double)sourceImage.Height * bili) / 2);
                        from.Y = 0;
                        from.Width = (int)Math.Floor(sourceImage.Height * bili);
                        from.Height = sourceImage.Height;

                        to.X = 0;
                        to.Y = 0;
                        to.Width = (int)Math.Floor(sourceImage.Height * bili);
                        to.Height = sourceImage.Height;
                    }
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    //在指定位置并且按指定大小绘制原图片的指定部分
                    g.DrawImage(sourceImage, to, from, GraphicsUnit.Pixel);

                    // The crop already has the target's aspect ratio, so stretching it onto the
                    // maxWidth by maxHeight canvas distorts it only by the rounding from
                    // Math.Floor.
                    Bitmap b = new Bitmap(maxWidth, maxHeight);
                    //新建一个画板   
                    Graphics bg = Graphics.FromImage(b);

                    //设置高质量插值法
                    bg.InterpolationMode = InterpolationMode.High;

                    //设置高质量,低速度呈现平滑程度   
                    bg.SmoothingMode = SmoothingMode.HighQuality;

                    //清空画布并以白色背景色填充   
                    bg.Clear(Color.White);

                    //在指定位置并且按指定大小绘制原图片的指定部分
                    bg.DrawImage(cropped, new Rectangle(0, 0, maxWidth, maxHeight), new Rectangle(0, 0, cropped.Width, cropped.Height), GraphicsUnit.Pixel);
                    // The graphics objects and bitmaps are released after saving.
                    b.Save(savePath, ici, parm);
                    bg.Dispose();
                    b.Dispose();
                    g.Dispose();
                    cropped.Dispose();
                }
            }

            // Image.FromFile keeps the source file open until this dispose, so saving over the
            // source path fails.
            sourceImage.Dispose();
        }
        #region 等比压缩图片
        /// <summary>
        /// targetWidth and targetHeight bound the result, and level is the JPEG quality used only
        /// when the image is scaled. An empty watermarkText or watermarkImage skips that watermark.
        /// An image watermark is also skipped when its file does not exist or it is larger than the
        /// output.
        /// </summary>
        public static void ZoomAuto(string sourFilePath, string savePath, double targetWidth, double targetHeight, string watermarkText, string watermarkImage, int level)
        {
            // Creates the output folder first so that Save does not fail on a missing directory;
            // a bare file name is saved in the current folder.
            string targetDir = Path.GetDirectoryName(savePath);
            if (targetDir != "" && !Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            Image img = Image.FromFile(sourFilePath);
            // An image already inside the box keeps its size; the watermarks are drawn onto the
            // loaded image itself, which is saved with default JPEG settings, so level has no
            // effect here.
            if (img.Width <= targetWidth && img.Height <= targetHeight)//未达到缩略图大小
            {
                if (watermarkText != "")//添加水印文字
                {
                    using (System.Drawing.Graphics gWater = Graphics.FromImage(img))
                    {
                        Font fontWater = new Font("黑体", 10);
                        Brush brushWater = new SolidBrush(System.Drawing.Color.White);
                        // The text is drawn in white at 10,10 from the top-left corner.
                        gWater.DrawString(watermarkText, fontWater, brushWater, 10, 10);
                        fontWater.Dispose();
                        brushWater.Dispose();
                        gWater.Dispose();
                    }
                }
                if (watermarkImage != "" && File.Exists(watermarkImage))//添加水印图片
                {
                    using (System.Drawing.Image watermark = Image.FromFile(watermarkImage))
                    {
                        if (img.Width >= watermark.Width && img.Height >= watermark.Height)
                        {
                            Graphics gWater = Graphics.FromImage(img);

                            //图片水印透明度设置 
                            ImageAttributes imgAttributes = new ImageAttributes();
                            ColorMap colorMap = new ColorMap();
                            colorMap.OldColor = Color.FromArgb(255, 0, 255, 0);
                            colorMap.NewColor = Color.FromArgb(0, 0, 0, 0);//将绿色底色设置为透明

                            ColorMap[] remapTable = { colorMap };
                            imgAttributes.SetRemapTable(remapTable, ColorAdjustType.Bitmap);

                            // The matrix keeps the colour channels and multiplies alpha by 0.5, so
                            // the watermark is drawn half transparent.
                            float[][] colorMatrixElements ={  
									  new float[]{1.0f,  0.0f,  0.0f,  0.0f,  0.0f},  new float[]{0.0f,  1.0f,  0.0f,  0.0f,  0.0f},                                                                new float[]{0.0f,  0.0f,  1.0f,  0.0f,  0.0f}, 
									  new float[]{0.0f,  0.0f,  0.0f, 0.5f,  0.0f},   new float[]{0.0f,  0.0f,  0.0f,  0.0f,  1.0f}}; 

                            ColorMatrix wmColorMatrix = new ColorMatrix(colorMatrixElements);
                            imgAttributes.SetColorMatrix(wmColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                            // The watermark keeps its own size and sits flush against the
                            // bottom-right corner.
                            gWater.DrawImage(watermark, new System.Drawing.Rectangle(img.Width - watermark.Width, img.Height - watermark.Height, watermark.Width, watermark.Height), 0, 0, watermark.Width, watermark.Height, System.Drawing.GraphicsUnit.Pixel, imgAttributes);
                            imgAttributes.Dispose();
                            gWater.Dispose();
                        }
                        watermark.Dispose();
                    }
                }
                img.Save(savePath, ImageFormat.Jpeg);
                img.Dispose();
            }
            else
            {
                double targetNewWidth = img.Width;
                double targetNewHeight = img.Height;
                // Images at least as wide as the target box, relative to its shape, are scaled by
                // width, the others by height, so the result fits inside both limits.
                if (img.Width / targetWidth >= img.Height / targetHeight)
                {
                    // Example: 1200x600 into 300x300 takes this branch (ratio 4 against 2) and
                    // gives 300x150.
                    if (img.Width > targetWidth)
                    {
                        targetNewWidth = targetWidth;
                        targetNewHeight = img.Height * (targetWidth / img.Width);
                    }
                }
                else
                {
                    // Scaled by height. Example: 600x1200 with targetHeight 300 gives 150x300.
                    if (img.Height > targetHeight)
                    {
                        targetNewHeight = targetHeight;
                        targetNewWidth = img.Width * (targetHeight / img.Height);
                    }
                }
                // The int casts drop fractions, so a computed height of 149.9 becomes 149.
                System.Drawing.Image bitmap = new System.Drawing.Bitmap((int)targetNewWidth, (int)targetNewHeight);
                Graphics gSmall = Graphics.FromImage(bitmap);
                gSmall.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gSmall.SmoothingMode = SmoothingMode.HighQuality;
                // The white fill shows through wherever the source has transparent pixels.
                gSmall.Clear(Color.White);

                gSmall.DrawImage(img, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);

                #region 水印
                // Same white text watermark as in the unscaled path, but on the scaled bitmap and
                // in a different font face.
                if (watermarkText != "")//添加水印文字
                {
                    using (System.Drawing.Graphics gWater = Graphics.FromImage(bitmap))
                    {
                        Font fontWater = new Font("宋体", 10);
                        Brush brushWater = new SolidBrush(System.Drawing.Color.White);
                        gWater.DrawString(watermarkText, fontWater, brushWater, 10, 10);
                        fontWater.Dispose();
                        brushWater.Dispose();
                        gWater.Dispose();
                    }
                }
                if (watermarkImage != "" && File.Exists(watermarkImage))//添加水印图片
                {
                    using (System.Drawing.Image watermark = Image.FromFile(watermarkImage))
                    {
                        if (bitmap.Width >= watermark.Width && bitmap.Height >= watermark.Height)
                        {
                            Graphics gWater = Graphics.FromImage(bitmap);

                            //图片水印透明度设置 
                            ImageAttributes imgAttributes = new ImageAttributes();
                            ColorMap colorMap = new ColorMap();
                            colorMap.OldColor = Color.FromArgb(255, 0, 255, 0);
                            colorMap.NewColor = Color.FromArgb(0, 0, 0, 0);//将绿色底色设置为透明

                            ColorMap[] remapTable = { colorMap };
                            imgAttributes.SetRemapTable(remapTable, ColorAdjustType.Bitmap);

                            float[][] colorMatrixElements ={  
									  new float[]{1.0f,  0.0f,  0.0f,  0.0f,  0.0f},  new float[]{0.0f,  1.0f,  0.0f,  0.0f,  0.0f},                                                                new float[]{0.0f,  0.0f,  1.0f,  0.0f,  0.0f}, 
									  new float[]{0.0f,  0.0f,  0.0f, 0.5f,  0.0f},   new float[]{0.0f,  0.0f,  0.0f,  0.0f,  1.0f}}; 

                            ColorMatrix wmColorMatrix = new ColorMatrix(colorMatrixElements);
                            imgAttributes.SetColorMatrix(wmColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                            // The watermark is placed against the scaled bitmap and is not itself
                            // scaled, so it covers a larger share of a smaller output.
                            gWater.DrawImage(watermark, new System.Drawing.Rectangle(bitmap.Width - watermark.Width, bitmap.Height - watermark.Height, watermark.Width, watermark.Height), 0, 0, watermark.Width, watermark.Height, System.Drawing.GraphicsUnit.Pixel, imgAttributes);
                            imgAttributes.Dispose();
                            gWater.Dispose();
                        }
                        watermark.Dispose();
                    }
                }
                #endregion
                //以下代码为保存图片时，设置压缩质量   
                EncoderParameters ep = new EncoderParameters();
                ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, level);//设置压缩的比例1-100   
                ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo ici = null;
                //找到jpg类型对应的编码解码信息
                foreach (ImageCodecInfo encoder in encoders)
                {
                    if (encoder.MimeType == "image/jpeg")
                        ici = encoder;
                }
                // Unlike the unscaled path, this save uses the JPEG encoder found above with the
                // caller's quality level.
                bitmap.Save(savePath, ici, ep);  //保存图片

                gSmall.Dispose();
                bitmap.Dispose();
                // img is released last, so the source file stays open until the scaled image has
                // been written.
                img.Dispose();
            }
        }
        #endregion
    }
}
