using OpenCvSharp;

namespace EasyOcr_IDReader
{
    /// <summary>
    /// Preprocesses ID images for text extraction (using EasyOCR).
    /// </summary>
    public class IdImagePreprocessor
    {
        private readonly string _savingPath;

        public IdImagePreprocessor(string savingPath)
        {
            if (string.IsNullOrEmpty(savingPath))
            {
                throw new ArgumentException("Saving path cannot be null or empty.");
            }

            if (!Directory.Exists(savingPath))
            {
                Directory.CreateDirectory(savingPath);
            }

            _savingPath = savingPath;
        }
        /// <summary>
        /// Primary preprocessing for address extraction via EasyOCR.
        /// Removes red text, produces grayscale output with denoise + sharpen + crop.
        /// Returns the saved preprocessed PNG path.
        /// </summary>
        public string PreprocessForOcr(string imagePath)
        {

            if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
            {
                throw new ArgumentException("imagePath invalid or file does not exist.");
            }

            // Read as BGR (Cv2 default). We'll handle color→gray conversion ourselves
            // so the red mask happens in the right domain.
            Mat src = Cv2.ImRead(imagePath, ImreadModes.Color);
            // The source Mat is released as soon as the red-free copy exists;
            // ConvertRedBlueToBlack always returns a fresh Mat, so nothing still points at src.
            Mat noRedBlue = ConvertRedBlueToBlack(src);
            src.Dispose();

            Mat gray = new Mat();
            Cv2.CvtColor(noRedBlue, gray, ColorConversionCodes.BGR2GRAY);
            noRedBlue.Dispose();

            // gray and rotated are separate Mats from here on, because RotateIfPortrait always
            // returns a new Mat (a rotation or a clone) and never gray itself.
            Mat rotated = RotateIfPortrait(gray);

            // Strength 45 is far above the Denoise default of 10, with a smaller search window of
            // 11 instead of 21. Each step returns a new Mat, and the previous one is disposed
            // here.
            rotated = Replace(rotated, Denoise(rotated, 45f, 7, 11));
            // Sharpening runs twice, so the kernel's centre weight of 3 compounds, giving a
            // combined gain of about 9 on edges.
            rotated = Replace(rotated, Sharpen(rotated));
            rotated = Replace(rotated, Sharpen(rotated));
            rotated = Replace(rotated, CropToContent(rotated));

            string name = Path.GetFileNameWithoutExtension(imagePath);
            // Images that share a file name but sit in different folders write to the same output
            // file, so a later one overwrites an earlier one.
            string savedPath = Path.Combine(_savingPath, $"{name}_preprocessed.png");
           rotated.ImWrite(savedPath);

            // The image is saved to disk, so dispose our Mat copies
            gray.Dispose();
            rotated.Dispose();

            return savedPath;
        }

        /// <summary>Disposes the Mat a step was computed from and returns the step's new Mat.</summary>
        private static Mat Replace(Mat previous, Mat next)
        {
            previous.Dispose();
            return next;
        }

        /// <summary>
        /// Removes red stains from a Romanian ID card image.
        /// </summary>
        private Mat ConvertRedBlueToBlack(Mat srcColor)
        {
            // Work on a copy so we never mutate the caller's image
            Mat dst = srcColor.Clone();

            using Mat hsv = new Mat();
            // OpenCV stores 8-bit hue in the range 0..179, so red sits at both ends and needs two
            // ranges.
            Cv2.CvtColor(srcColor, hsv, ColorConversionCodes.BGR2HSV);

            // --- Red detection (wraps around 0° and 180° in HSV) ---
            using Mat maskRed1 = new Mat();
            using Mat maskRed2 = new Mat();
            // The low-hue range needs brightness of at least 140, while the high-hue range accepts
            // 100. The lower red band therefore has to be brighter to count.
            Cv2.InRange(hsv,
                new Scalar(0, 120, 140),
                new Scalar(10, 255, 255),
                maskRed1);
            Cv2.InRange(hsv,
                new Scalar(160, 120, 100),
                new Scalar(180, 255, 255),
                maskRed2);

            using Mat maskRed = new Mat();
            Cv2.BitwiseOr(maskRed1, maskRed2, maskRed);

            // Zero-out the masked pixels in the destination image.
            if (Cv2.CountNonZero(maskRed) > 0)
            {

                // Masked pixels become black, and after grayscale conversion they are
                // indistinguishable from printed text.
                dst.SetTo(new Scalar(0, 0, 0), maskRed); // black = no red
            }
            else
            {


                using Mat balancedGray = new Mat();
                // With no red present, contrast equalisation takes the place of stain removal, so
                // the two branches give different kinds of image.
                Cv2.CvtColor(srcColor, balancedGray, ColorConversionCodes.BGR2GRAY);

                // Apply Contrast Limited Adaptive Histogram Equalization (CLAHE)
                var clahe = Cv2.CreateCLAHE(clipLimit: 3.0, tileGridSize: new Size(8, 8));
                using Mat balancedNormalized = new Mat();
                clahe.Apply(balancedGray, balancedNormalized);

                // Return back as BGR so the caller's grayscale conversion still applies
                Cv2.CvtColor(balancedNormalized, dst, ColorConversionCodes.GRAY2BGR);
            }

            return dst;
        }

        /// <summary>
        /// Defaults: filter strength 10, a 7x7 template and a 21x21 search window. Larger h removes
        /// more noise but smooths away fine strokes.
        /// </summary>
        private Mat Denoise(Mat src, float h = 10, int templateWindowSize = 7, int searchWindowSize = 21)
        {
          Mat dst = new Mat();
            // Non-local means denoising here works on a single-channel image only, so it has to
            // run after grayscale conversion.
            Cv2.FastNlMeansDenoising(src, dst, h, templateWindowSize, searchWindowSize);

            return dst;
        }

        private Mat Sharpen(Mat src)
        {
            // Create sharpening kernel (identity minus scaled Laplacian)
            Mat kernel = new Mat(3, 3, MatType.CV_32F);
            // The weights sum to 1 (3 - 4 x 0.5), so flat areas keep their brightness and only
            // edges are amplified.
            float[,] kernelData = new float[,]
            {
                { 0, -0.5f, 0 },
                { -0.5f, 3.0f, -0.5f },
                { 0, -0.5f, 0 }
            };

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    kernel.Set(i, j, kernelData[i, j]);
                }
            }

            Mat dst = new Mat();
            // Depth -1 keeps the source depth, so 8-bit results saturate at 0 and 255.
            Cv2.Filter2D(src, dst, -1, kernel, borderType: BorderTypes.Reflect101);
            kernel.Dispose();

            return dst;

        }

        private Mat RotateIfPortrait(Mat src)
         {
        if (src.Height > src.Width)
        {
            Mat dst = new Mat();
            // Portrait input is turned to landscape, always counter-clockwise. A card photographed
            // the other way round ends up upside down.
            Cv2.Rotate(src, dst, RotateFlags.Rotate90Counterclockwise);
            return dst;
        }
        // The clone keeps ownership uniform, because the caller always receives a Mat it did not
        // pass in.
        return src.Clone();
        }
        private Mat CropToContent(Mat src, double minContourArea = 200, int margin = 10)
        {
            Mat binary = new Mat();
            // With Otsu the threshold value 0 is ignored and picked from the histogram, and the
            // output is 0 or 255.
            Cv2.Threshold(src, binary, 0, 255, ThresholdTypes.Otsu);

            // Invert when the foreground covers more than half of the image
            if (Cv2.CountNonZero(binary) > (binary.Rows * binary.Cols) / 2)
            {
                Cv2.BitwiseNot(binary, binary);
            }

            // Close horizontally to link characters into solid text lines
            using Mat kernel = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(15, 5));
            using Mat dilated = new Mat();
            // The 15x5 kernel bridges horizontal gaps up to about 15 px, so letters merge into
            // line blobs that clear the 200 px² area filter.
            Cv2.MorphologyEx(binary, dilated, MorphTypes.Close, kernel, iterations: 1);

            Cv2.FindContours(dilated, out Point[][] contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            // The bounds start inverted, so the first accepted contour sets them.
            int xMin = src.Width; int yMin = src.Height;
            int xMax = 0; int yMax = 0;
            bool foundText = false;

            foreach (var contour in contours)
            {
                if (Cv2.ContourArea(contour) < minContourArea) continue;

                Rect boundingBox = Cv2.BoundingRect(contour);

                xMin = Math.Min(xMin, boundingBox.X);
                yMin = Math.Min(yMin, boundingBox.Y);
                xMax = Math.Max(xMax, boundingBox.Right);
                yMax = Math.Max(yMax, boundingBox.Bottom);
                foundText = true;
            }
            binary.Dispose();
            kernel.Dispose();
            dilated.Dispose();

            // Fallback safety if no text boxes were found
            if (!foundText)
            {
                return src.Clone();
            }
            xMin = Math.Max(0, xMin - margin);
            yMin = Math.Max(0, yMin - margin);
            // The bounds are clamped to the last pixel index. The width computed below then drops
            // the final column, so a full-width crop is one pixel narrower than the image.
            xMax = Math.Min(src.Width - 1, xMax + margin);
            yMax = Math.Min(src.Height - 1, yMax + margin);

            int finalWidth = xMax - xMin;
            int finalHeight = yMax - yMin;

            if (finalWidth <= 0 || finalHeight <= 0)
            {
                return src.Clone();
            }

            // The ROI shares memory with src, so Clone gives the caller an independent buffer.
            return new Mat(src, new Rect(xMin, yMin, finalWidth, finalHeight)).Clone();
        }

    }

}
