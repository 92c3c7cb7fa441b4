/*
 * Builds a histogram bitmap from a list of float samples. The constructors store the samples and
 * fix the interval boundaries (Demarcation) in one of three ways: keep the defaults, divide the
 * span from MinExtremum up to a given maximum evenly, or span the samples' own range. GetBargraph
 * draws the axes and then calls GetRectangleFs, which calls GetTopLeftPointFOfSegment, which calls
 * GetSampleNumbersOfPerSegment to count the samples in each interval. Those counts set the bar
 * heights and are also drawn as labels. Init must run before GetDemarcation whenever the range
 * comes from the samples, because GetDemarcation reads MaxSample and MinSample.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace BELDARIO.Exam.BLL
{
    public class StatisticsGraph
    {
        List<float> Samples;
        double MaxSample;
        double MinSample;

        /// <summary>
        /// Lower bound for evenly spaced boundaries; it stays 0 unless overwritten from the samples
        /// or set by a caller, but constructors read it before any caller can set it.
        /// </summary>
        public int MinExtremum;
        int NumberOfSegments = 10;
        int MaxExtremum = 100;
        /// <summary>
        /// Default boundaries: nine values plus MaxExtremum, appended during counting, give ten
        /// intervals.
        /// </summary>
        float[] Demarcation = new float[] { 10, 20, 30, 40, 50, 60, 70, 80, 90 };
        /// <summary>
        /// True keeps MaxExtremum and MinExtremum as given; false makes GetDemarcation derive both
        /// from the sample range.
        /// </summary>
        bool _hasSpecifiedExtremum = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticsGraph"/> class.
        /// </summary>
        /// <param name="samples">The samples.</param>
        public StatisticsGraph(List<float> samples)
        {
            // Keeps the default boundaries, segment count and MaxExtremum of 100.
            Init(samples);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticsGraph"/> class.
        /// </summary>
        /// <param name="samples">The samples.</param>
        /// <param name="numberOfSegments">The number of segments.</param>
        public StatisticsGraph(List<float> samples, int numberOfSegments)
        {
            // Example: samples from 3.5 to 17.2 with 4 segments give MaxExtremum 18, MinExtremum 2
            // and a step of 4, so the boundaries are {6, 10, 14}.
            HasSpecifiedExtremum = false;
            Init(samples);
            NumberOfSegments = numberOfSegments;
            Demarcation = GetDemarcation();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticsGraph"/> class.
        /// </summary>
        /// <param name="samples">The samples.</param>
        /// <param name="numberOfSegments">The number of segments.</param>
        /// <param name="maxExtremum">The extreme.</param>
        public StatisticsGraph(List<float> samples, int numberOfSegments, int maxExtremum)
        {
            HasSpecifiedExtremum = true;
            // MaxExtremum is set before GetDemarcation reads it; for example, 100 with 5 segments
            // and MinExtremum 0 gives {20, 40, 60, 80}.
            MaxExtremum = maxExtremum;
            Init(samples);
            NumberOfSegments = numberOfSegments;
            Demarcation = GetDemarcation();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticsGraph"/> class.
        /// </summary>
        /// <param name="samples">The samples.</param>
        /// <param name="demarcation">The Y's demarcation.</param>
        /// <param name="maxExtremum">The extreme.</param>
        public StatisticsGraph(List<float> samples, float[] demarcation, int maxExtremum)
        {
            HasSpecifiedExtremum = true;
            Init(samples);
            MaxExtremum = maxExtremum;
            // The array is stored as passed, not copied. Counting treats each interval as
            // (previous, current], so it relies on the order of these values.
            Demarcation = demarcation;
            NumberOfSegments = demarcation.Count();
        }

        void Init(List<float> samples)
        {
            Samples = samples;
            // LINQ Max and Min throw InvalidOperationException on an empty list, so every
            // constructor fails for empty input.
            MaxSample = Samples.Max();
            MinSample = Samples.Min();
        }

        public bool HasSpecifiedExtremum
        {
            get { return _hasSpecifiedExtremum; }
            private set { _hasSpecifiedExtremum = value; }
        }

        /// <summary>
        /// Gets the demarcation.
        /// </summary>
        /// <returns></returns>
        float[] GetDemarcation()
        {
            // With zero or one segment there are no inner boundaries, and Demarcation becomes
            // null.
            if (NumberOfSegments <= 1)
            {
                return null;
            }

            float[] d = new float[NumberOfSegments - 1];

            if (!HasSpecifiedExtremum)
            {
                // Floor plus one and floor minus one leave the largest sample strictly below
                // MaxExtremum and the smallest strictly above MinExtremum.
                MaxExtremum = Convert.ToInt32(Math.Floor(MaxSample)) + 1;
                MinExtremum = Convert.ToInt32(Math.Floor(MinSample)) - 1;
            }

            // Computed in float, so uneven spans give fractional boundaries; for example, a span
            // of 10 over 3 segments gives 3.333.
            float perUnit = ((MaxExtremum - MinExtremum) * 1.0f) / NumberOfSegments;

            for (int i = 0; i < NumberOfSegments - 1; i++)
            {
                // Stores only the inner boundaries; the top bound MaxExtremum is appended later in
                // GetSampleNumbersOfPerSegment.
                d[i] = (MinExtremum + perUnit * (i + 1));
            }

            return d;
        }

        /// <summary>
        /// Gets the sample numbers of per segment.
        /// </summary>
        /// <returns></returns>
        Dictionary<float, int> GetSampleNumbersOfPerSegment()
        {
            Dictionary<float, int> DicSampleNumbers = new Dictionary<float, int>();

            List<float> L = new List<float>();

            foreach (var item in Demarcation)
            {
                L.Add(item);
            }

            // Adding MaxExtremum as the last upper bound turns N-1 boundaries into N intervals; a
            // sample above MaxExtremum falls in no interval and is not counted.
            L.Add(this.MaxExtremum);

            for (int i = 0; i < L.Count; i++)        //循环区间
            {
                int count = 0;

                foreach (var item in Samples)   //循坏每个样本
                {
                    // The first interval has no lower bound, so it counts every sample at or below
                    // the first boundary, including samples below MinExtremum.
                    if (i == 0)
                    {
                        if (item <= L[i])
                        {
                            count += 1;
                        }
                    }
                    else
                        if ((item <= L[i] && item > L[i - 1]))
                        {
                            count += 1;
                        }
                }

                // Dictionary.Add throws ArgumentException on a repeated key, for example when
                // MaxExtremum equals the last boundary. The drawing code reads entries back by
                // position with ElementAt, pairing entry i with rectangle i.
                DicSampleNumbers.Add(L[i], count);    //加入字典
            }

            return DicSampleNumbers;
        }

        /// <summary>
        /// Gets the top left points of segment.
        /// </summary>
        /// <param name="bottomLeft">The bottom left.</param>
        /// <param name="UsableWidth">Width of the usable.</param>
        /// <param name="UsableHeight">Height of the usable.</param>
        /// <param name="widthPerSeg">The width per seg.</param>
        /// <param name="unitHeight">The per unit height.</param>
        /// <returns></returns>
        List<PointF> GetTopLeftPointFOfSegment(PointF bottomLeft, float UsableWidth, float UsableHeight,
                                                                                                              out float widthPerSeg, out float unitHeight,
                                                                                                              out Dictionary<float, int> SampleNumbersOfPerSegment)
        {
            List<PointF> points = new List<PointF>();

            //1.取得每段的数据量
            SampleNumbersOfPerSegment = GetSampleNumbersOfPerSegment();
            //2.求最多的数据量，以确定每个小接的高度
            int maxNumberOfSamples = SampleNumbersOfPerSegment.Max(x => x.Value);
            // Width is cut into 2n+1 equal slots, with bars in the odd slots and gaps between
            // them; for example, 10 intervals across 320 px give slots about 15.2 px wide.
            widthPerSeg = UsableWidth / (SampleNumbersOfPerSegment.Count * 2 + 1);
            // The fullest interval fills the whole usable height. If every count is zero, this
            // float division by zero gives an infinite unit height.
            unitHeight = UsableHeight / maxNumberOfSamples;

            for (int i = 0; i < SampleNumbersOfPerSegment.Count; i++)
            {
                PointF point = new PointF();
                point.X = bottomLeft.X + (i * 2 + 1) * widthPerSeg;
                // GDI+ Y grows downward, so a bar's top edge sits its height above the baseline.
                point.Y = bottomLeft.Y - SampleNumbersOfPerSegment.ElementAt(i).Value * unitHeight;
                points.Add(point);
            }

            return points;
        }

        /// <summary>
        /// 取RectangleF数组
        /// </summary>
        /// <returns></returns>
        RectangleF[] GetRectangleFs(PointF bottomLeft, float UsableWidth, float UsableHeight, out Dictionary<float, int> SampleNumbersOfPerSegment)
        {
            float widthPerSeg = 0;
            float unitHeight = 0;
            List<PointF> points = GetTopLeftPointFOfSegment(bottomLeft, UsableWidth, UsableHeight,
                                                                                                            out widthPerSeg, out unitHeight,
                                                                                                            out SampleNumbersOfPerSegment);

            RectangleF[] rects = new RectangleF[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                // Each rectangle hangs down from its top-left point by count times unitHeight, so
                // its bottom lands on the X axis.
                rects[i] = new RectangleF(points[i],
                                                                      new SizeF(widthPerSeg,
                                                                                SampleNumbersOfPerSegment.ElementAt(i).Value * unitHeight));
            }

            return rects;
        }


        /// <summary>
        /// Gets the bargraph.
        /// </summary>
        public Bitmap GetBargraph(int width, int heigh, string XunitName, string YunitName, string familyName = "宋体")
        {
            //一、准备工作
            Font font = new Font(familyName, 10);

            //二、创建画布、签字笔、颜料
            Bitmap bitmap = new Bitmap(width, heigh);
            Graphics g = Graphics.FromImage(bitmap);
            g.Clear(Color.White);

            g.SmoothingMode = SmoothingMode.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            g.PixelOffsetMode = PixelOffsetMode.Half;

            //三、画坐标系及坐标点
            int margin = 30;      //边距
            // Inner gap that keeps the bars clear of the arrowheads at the top of the Y axis and
            // the right end of the X axis.
            int InVmargin = 20;

            //设置坐标原点
            PointF org = new PointF(margin, heigh - margin);

            //设置坐标Y轴的坐标范围 (0,max)
            PointF YRangeTop = new PointF(org.X, margin);   //y轴方向值
            // The arrowhead wings sit 6 px either side of the axis tip and 10 px back from it.
            PointF YRangeTopLeftArrow = new PointF(YRangeTop.X - 6, YRangeTop.Y + 10);  //y轴箭头顶点点

            PointF YRangeTopRightArrow = new PointF(YRangeTop.X + 6, YRangeTopLeftArrow.Y);    //箭头右点

            g.DrawLines(Pens.Black, new PointF[3] { YRangeTopLeftArrow, YRangeTop, YRangeTopRightArrow });    //绘制Y轴
            // The Y unit name goes left of and just above the arrow tip.
            g.DrawString(string.Format("({0})", YunitName), font, Brushes.Black, YRangeTopLeftArrow.X - 20, YRangeTop.Y - 14);   //箭头左偏移，上偏移

            //设置坐标X轴的坐标范围(0,max)
            PointF xRangeRight = new PointF(width - margin, org.Y);         //X轴方向值
            PointF XRangeRightTopArrow = new PointF(xRangeRight.X - 10, xRangeRight.Y - 6);     //x轴箭头顶点
            PointF XRangeRightBottomArrow = new PointF(XRangeRightTopArrow.X, xRangeRight.Y + 6);   //x轴箭头底点

            g.DrawLines(Pens.Black, new PointF[3] { XRangeRightTopArrow, xRangeRight, XRangeRightBottomArrow });   //绘制X轴
            // The X unit name goes just below the arrowhead.
            g.DrawString(string.Format("({0})", XunitName), font, Brushes.Black, XRangeRightTopArrow.X - 3, XRangeRightTopArrow.Y + 13);   //向左偏移，向下偏移

            g.DrawLines(Pens.Black, new PointF[3] { YRangeTop, org, xRangeRight });    //绘制坐标轴

            // Example: a height of 300 puts the origin at Y 270, leaving 220 px for the tallest
            // bar; a width of 400 leaves 320 px for the bars.
            float UsableHeight = org.Y - margin - InVmargin;
            float UsableWidth = width - margin * 2 - InVmargin;

            #region 绘制柱图
            Dictionary<float, int> SampleNumbersOfPerSegment = null;
            // The origin serves as the bottom-left corner of the bar area, so the bars stand on
            // the X axis.
            RectangleF[] recs = GetRectangleFs(org, UsableWidth, UsableHeight, out SampleNumbersOfPerSegment);  //所有的矩形

            g.FillRectangles(new SolidBrush(Color.FromArgb(70, 161, 185)), recs);   //画填充的柱图

            #region 绘制每段的描述及数值
            string text = string.Empty;
            string text2 = string.Empty;

            for (int i = 0; i < SampleNumbersOfPerSegment.Count; i++)
            {
                //绘制分界点描述

                if (i == 0)
                {
                    // Boundaries are printed with no decimals, so nearby fractional boundaries can
                    // show the same number.
                    text = "X<=" + SampleNumbersOfPerSegment.ElementAt(i).Key.ToString("F0");
                }
                else
                {
                    text = string.Format("{0}<X<={1}",
                        SampleNumbersOfPerSegment.ElementAt(i - 1).Key.ToString("F0"),
                        SampleNumbersOfPerSegment.ElementAt(i).Key.ToString("F0"));
                }

                // The interval label starts 8 px left of its bar and 5 px below the axis.
                g.DrawString(text, font, Brushes.Black, recs[i].X - 8, org.Y + 5);

                //绘制每个分界点的数值
                text2 = SampleNumbersOfPerSegment.ElementAt(i).Value.ToString();    //每段的人数
                // The count label sits 13 px above the bar's top edge.
                g.DrawString(text2, font, Brushes.Black, recs[i].X + 3, recs[i].Y - 13);
            }

            #endregion
            #endregion

            // The caller receives the bitmap and is responsible for disposing it.
            return bitmap;
        }
    }
}
