using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace BELDARIO.Exam.Common
{
    /// <summary>
    /// 成绩样本的正态分布：用样本的平均数与标准差画出正态分布曲线
    /// </summary>
    public class MathX
    {
        private readonly List<double> samples;

        public MathX(List<double> samples)
        {
            this.samples = samples;
        }

        /// <summary>
        /// 画正态分布图，横轴为 0 到满分，纵轴为概率密度
        /// </summary>
        public Bitmap GetGaussianDistributionGraph(int width, int height, int totalScore, string familyName = "宋体", float margin = 30)
        {
            double mean = samples.Average();
            double sigma = Math.Sqrt(samples.Sum(x => (x - mean) * (x - mean)) / samples.Count);
            if (sigma <= 0)
            {
                throw new InvalidOperationException("样本的标准差为 0，无法画正态分布图");
            }

            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graph = Graphics.FromImage(bitmap))
            using (Font font = new Font(familyName, 9))
            {
                graph.Clear(Color.White);
                graph.SmoothingMode = SmoothingMode.HighQuality;

                float left = margin, right = width - margin, top = margin, bottom = height - margin;
                graph.DrawLine(Pens.Black, left, bottom, right, bottom);
                graph.DrawLine(Pens.Black, left, bottom, left, top);

                // 曲线最高点（x = 平均数）画在纵轴 90% 的高度
                double peak = 1 / (sigma * Math.Sqrt(2 * Math.PI));
                int steps = (int)(right - left);
                PointF[] points = new PointF[steps + 1];
                for (int i = 0; i <= steps; i++)
                {
                    double score = totalScore * (double)i / steps;
                    double density = peak * Math.Exp(-(score - mean) * (score - mean) / (2 * sigma * sigma));
                    points[i] = new PointF(left + i, (float)(bottom - density / peak * (bottom - top) * 0.9));
                }
                graph.DrawLines(Pens.Blue, points);

                float meanX = left + (float)(mean / totalScore * (right - left));
                graph.DrawLine(Pens.Gray, meanX, bottom, meanX, top);
                graph.DrawString(string.Format("平均分 {0:f2}  标准差 {1:f2}", mean, sigma), font, Brushes.Black, left + 4, top - 18);
                graph.DrawString("0", font, Brushes.Black, left - 4, bottom + 4);
                graph.DrawString(totalScore.ToString(), font, Brushes.Black, right - 12, bottom + 4);
            }
            return bitmap;
        }
    }
}
