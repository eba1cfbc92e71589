/*
 * Draws a filled wave of repeated sine-like humps with SkiaSharp and animates it by sliding it
 * sideways. Draw builds the path in pixels from the size properties and the display density, and
 * sets up the paint as a single color or a top-to-bottom gradient that fades out. OnPaintSurface
 * builds it on first use and paints it at the current horizontal shift. Start runs a loop about 30
 * times a second that advances waveShiftX and, when HasWobble is set, swaps in a jittery path
 * effect through SetWobble, until Stop clears pageIsActive.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Current
{
    public class WaveView : SKCanvasView
    {
        /// <summary>
        /// Each Bezier control point sits this percentage of half a wave width away from its end
        /// point; see offsetX in Draw.
        /// </summary>
        protected const float _BezierSineApproximation = 36.42f;

        /// <summary>
        /// Sizes and positions are in device-independent units; Draw multiplies them by the display
        /// density.
        /// </summary>
        public float WaveLeft { get; set; } 
        public float WaveTop { get; set; }

        public float WavesPerScreen { get; set; }

        /// <summary>
        /// The number of full waves in the path; the animation shifts the path left by one to two
        /// wave widths.
        /// </summary>
        public int TimesWaveRepeats { get; set; } = 3;

        public float WaveWidth { get; set; }
        public float WaveHeight { get; set; }

        public bool isDrawn = false;

        /// <summary>
        /// Hex color strings; a leading # is removed before parsing.
        /// </summary>
        public string ColorTop { get; set; } = "CCCCCC";
        public string ColorBottom { get; set; } = "333333";
        public float SecondsPerCycle { get; set; } = 4;
        public bool HasWobble { get; set; }
        public float Turbulance { get; set; } = 1;
        public bool Monochrome { get; set; }

        protected SKPath wavePath;
        protected SKPaint wavePaint;
        protected SKColor colorTop;
        protected SKColor colorBottom;

        protected float actualWaveLeft;
        protected float actualWaveWidth;
        protected float actualWaveHeight;
        protected float actualWaveTop;

        protected static DisplayInfo _Display = DeviceDisplay.MainDisplayInfo;

        protected System.Diagnostics.Stopwatch animationClock = new System.Diagnostics.Stopwatch();
        protected bool pageIsActive;

        protected float waveShiftX;

        /// <summary>
        /// Cache of composed path effects keyed by the rounded segment length and deviation, so
        /// repeated values reuse one object.
        /// </summary>
        protected Hashtable wobbles = new Hashtable();
        /// <summary>
        /// Incremented once per half cycle and used as the seed when a new discrete effect is
        /// built.
        /// </summary>
        protected uint deviationSeedAssist;

        /// <summary>
        /// Set after each paint and cleared by SetWobble, so the loop changes the effect only after
        /// a frame that used the last one has been painted.
        /// </summary>
        protected bool painted = false;

        public WaveView()
        {

        }

        /// <summary>
        /// Rebuilds the path and paint from the current properties and marks the view drawn; it
        /// does not invalidate the surface.
        /// </summary>
        public void Draw()
        {
            // A zero width defaults to the screen width in device-independent units, divided by
            // WavesPerScreen when that is non-zero.
            if (WaveWidth.Equals(0))
            {
                WaveWidth = (float)(_Display.Width / _Display.Density);
                if (!WavesPerScreen.Equals(0)) {
                    WaveWidth /= WavesPerScreen;
                }
            }

            wavePath = new SKPath();

            // Converted to physical pixels, since the canvas draws in pixels.
            actualWaveLeft = WaveLeft * (float)(_Display.Density);
            actualWaveWidth = WaveWidth * (float)(_Display.Density);
            actualWaveHeight = WaveHeight * (float)(_Display.Density);
            actualWaveTop = WaveTop * (float)(_Display.Density);

            float x = actualWaveLeft;
            float centerX = x + (actualWaveWidth / 2);
            float nextX = x + actualWaveWidth;
            float y = actualWaveTop;
            float nextY = y + actualWaveHeight;
            // For a 100-pixel wave, offsetX is 50 * 36.42 / 100 = 18.21 pixels.
            float offsetX = (actualWaveWidth / 2) * _BezierSineApproximation / 100;

            // Starts one wave height below the troughs, so a solid band lies under the wave, then
            // rises to the trough line.
            wavePath.MoveTo(x, nextY + actualWaveHeight);
            wavePath.LineTo(x, nextY);
            
            for (int i = 0; i < TimesWaveRepeats; i++)
            {
                // The first curve rises from the trough at x to the crest at centerX, and the
                // second falls to the next trough at nextX; y is the crest line and nextY the
                // trough line.
                wavePath.CubicTo(x + offsetX, nextY, centerX - offsetX, y, centerX, y);
                wavePath.CubicTo(centerX + offsetX, y, nextX - offsetX, nextY, nextX, nextY);

                //increment the x points...

                x += actualWaveWidth;
                centerX += actualWaveWidth;
                nextX += actualWaveWidth;
            }

            // Drops to the bottom and returns left; filling closes the contour implicitly.
            wavePath.LineTo(x, nextY + actualWaveHeight);
            wavePath.LineTo(actualWaveLeft, nextY + actualWaveHeight);

            // Parsed only while unset, so later changes to ColorTop or ColorBottom are not picked
            // up.
            if (colorTop == default(SKColor))
            {
                colorTop = SKColor.Parse(ColorTop.Replace("#", ""));
            }

            if (colorBottom == default(SKColor))
            {
                colorBottom = SKColor.Parse(ColorBottom.Replace("#", ""));
            }

            if (Monochrome)
            {
                wavePaint = new SKPaint
                {
                    IsAntialias = true,
                    Color = colorTop
                };
            } else {
                // The gradient runs from the crest line to the bottom of the path with evenly
                // spaced stops: the top color, the bottom color, then the bottom color fully
                // transparent.
                wavePaint = new SKPaint
                {
                    IsAntialias = true,
                    Shader = SKShader.CreateLinearGradient(new SKPoint(0, y), new SKPoint(0, nextY + actualWaveHeight), new SKColor[] { colorTop, colorBottom, colorBottom.WithAlpha(0) }, null, SKShaderTileMode.Clamp),
                };
            }


            isDrawn = true;
        }

        /// <summary>
        /// Builds the path on first paint, then redraws it shifted by waveShiftX on a cleared
        /// canvas.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            if (!isDrawn) {
                Draw();
            }

            SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear(SKColors.Transparent);
            canvas.Translate(waveShiftX, 0);
            canvas.DrawPath(wavePath, wavePaint);

            painted = true;
        }

        /// <summary>
        /// Does nothing unless HasWobble is set; wavePaint must already exist, so Draw must have
        /// run.
        /// </summary>
        public void SetWobble(float segLength, float deviation)
        {
            if (HasWobble)
            {
                

                // The key leaves out deviationSeedAssist, so a cached effect keeps the seed it was
                // first built with.
                string key = segLength.ToString() + "," + deviation.ToString();
                SKPathEffect pe;
                if (wobbles.ContainsKey(key))
                {
                    pe = (SKPathEffect)wobbles[key];
                } else {
                    // Rounds corners with a radius of half the segment length, then breaks the
                    // path into pieces segLength long, each moved randomly by up to deviation.
                    pe = SKPathEffect.CreateCompose(SKPathEffect.CreateCorner(segLength / 2), SKPathEffect.CreateDiscrete(segLength, deviation, deviationSeedAssist));
                    wobbles.Add(key, pe);
                }

                wavePaint.PathEffect = pe;

                painted = false;
            }
        }

        /// <summary>
        /// Because this is async void, the call returns at the first await and the loop keeps
        /// running until Stop.
        /// </summary>
        public async void Start()
        {
            pageIsActive = true;

            await AnimationLoop();
        }

        /// <summary>
        /// The loop sees the flag after its current delay and then stops the clock; a later Start
        /// resumes the clock from its elapsed time.
        /// </summary>
        public void Stop()
        {
            pageIsActive = false;
        }

        private async Task AnimationLoop()
        {
            animationClock.Start();
            double wPrior = 0;
            bool flip =  false;

            // The base segment length is three times the fourth root of one wave's diagonal,
            // divided by Turbulance. Example: height 40 and width 300 pixels give a diagonal of
            // about 302.7, a fourth root of 17.4 and a base of about 52.2; growth is sqrt(52.2) ≈
            // 7.2 and maximum deviation sqrt(40) ≈ 6.3.
            float segLengthBase = 3 * (float)System.Math.Sqrt(System.Math.Sqrt(System.Math.Pow(actualWaveHeight, 2) + System.Math.Pow(actualWaveWidth, 2))) / Turbulance;
            float growSegmentBy = (float)System.Math.Sqrt(segLengthBase) * Turbulance;
            float maxDeviation = (float)System.Math.Sqrt(actualWaveHeight) * Turbulance;
            float deviationAbs;

            while (pageIsActive)
            {
                // w is the phase through the cycle, in [0, 1), and wDouble the phase through the
                // current half cycle. When wDouble wraps back, the deviation sign flips and the
                // seed changes.
                double w = (animationClock.Elapsed.TotalSeconds) % SecondsPerCycle / SecondsPerCycle;
                double wDouble = w % .5;
                if (wPrior>wDouble) {
                    flip = !flip;
                    deviationSeedAssist++;
                }

                wPrior = wDouble;

                // The segment length grows across each cycle from the base to the base plus
                // growSegmentBy.
                float segLength = segLengthBase + (float)w * growSegmentBy;

                if (segLength > 0 && HasWobble && painted)
                {
                    // Deviation is a triangle over each half cycle: 0 rising to 0.5 at a quarter
                    // and back to 0, negated on alternate halves and scaled by maxDeviation.
                    // wDouble 0.1 gives 0.2; wDouble 0.4 gives 0.8, then 0.2.
                    float deviation = (float)(wDouble * 2);
                    if (wDouble > .25)
                    {
                        deviation = 1 - deviation;
                    }
                    if (flip)
                    {
                        deviation = -deviation;
                    }

                    deviationAbs = deviation * maxDeviation;
                    
                    // Both values are rounded so the cache keys repeat.
                    SetWobble((float)System.Math.Round(segLength), (float)System.Math.Round(deviationAbs));
                }
                // The shift runs from one to two wave widths left over each cycle. Because the
                // path repeats every wave width, the jump back when w wraps lines up. With
                // SecondsPerCycle 4, at 1 second w is 0.25 and the shift is -1.25 wave widths.
                waveShiftX = -1 * actualWaveWidth * (float)(1 + w);
                InvalidateSurface();

                // Waits about 33 milliseconds between frames.
                await Task.Delay(TimeSpan.FromSeconds(1d / 30d));
            }
            animationClock.Stop();
        }
    }
}
