/*
 * Draws a filled speech-bubble label: a rounded rectangle with a rounded triangular arrow under
 * it, both in one color taken from resources. Update takes the label bounds and a horizontal thumb
 * position, rebuilds both cached paths and invalidates the view. Draw then fills those paths. Init
 * must run before either method, because both use the paths and paint it creates.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Graphics;
using Android.Util;
using Android.Widget;

using AndroidX.Core.Content;

using SolsaVel.Core.Geometry;

namespace SolsaVel.Droid.Controls;

[Register("SolsaVel.Droid.Controls.SliderLabelView")]
public class SliderLabelView :FrameLayout
{
    private Path? _path;
    private Path? _roundedTriangle;
    private Paint? _paint;

    /// <summary>
    /// Unit-circle cosines and sines for the three triangle corners at 0, 120 and 240 degrees.
    /// Sin30 is 0.5, so dividing by it doubles a length.
    /// </summary>
    private readonly double Cos0 = Math.Cos(Math3D.DegreeToRadians(0));
    private readonly double Cos120 = Math.Cos(Math3D.DegreeToRadians(120));
    private readonly double Cos240 = Math.Cos(Math3D.DegreeToRadians(240));
    private readonly double Sin0 = Math.Sin(Math3D.DegreeToRadians(0));
    private readonly double Sin120 = Math.Sin(Math3D.DegreeToRadians(120));
    private readonly double Sin240 = Math.Sin(Math3D.DegreeToRadians(240));
    private readonly double Sin30 = Math.Sin(Math3D.DegreeToRadians(30));

    public SliderLabelView(Context context) : base(context)
    {
        Init(context);
    }

    public SliderLabelView(Context context, IAttributeSet? attrs) : base(context, attrs)
    {
        Init(context);
    }

    public SliderLabelView(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
        Init(context);
    }

    public SliderLabelView(Context context, IAttributeSet? attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
    {
        Init(context);
    }

    private void Init(Context context)
    {
        _path = new Path();
        _roundedTriangle = new Path();
        _paint = new Paint();
        _paint.SetStyle(Paint.Style.Fill);
        _paint.AntiAlias = true;
        _paint.Color = new Color(ContextCompat.GetColor(context, Resource.Color.slider_label_color));
        // A transparent background leaves only the two filled paths visible.
        this.SetBackgroundColor(Color.Transparent);
    }

    public void Update(float x, float y, float width, float height, float thumbPos)
    {

        // The padding dimension serves as both the outward margin around the bounds and the corner
        // radius.
        float rawBorderMargin = this.Resources.GetDimension(Resource.Dimension.sliderLayoutPadding);
        float arrowHeightMargin = this.Resources.GetDimension(Resource.Dimension.sliderArrowHeightMargin);
        //apply border margin

        float left = x - rawBorderMargin;
        float top = y - rawBorderMargin;
        float right = x + width + rawBorderMargin;
        float bottom = y + height + rawBorderMargin;
        //consruct path (without arrow)

        float cornerRadius = rawBorderMargin;

        _path!.Reset();
        // The path starts just past the top-left corner. Each ArcTo joins the previous point with
        // a straight edge, then sweeps 90 degrees through an oval cornerRadius across. The corners
        // are drawn in the order top-right, bottom-right, bottom-left, top-left.
        _path.MoveTo(left + cornerRadius, top);
        _path.ArcTo(new RectF(right - cornerRadius, top, right, top + cornerRadius), 270.0f, 90.0f);
        _path.ArcTo(new RectF(right - cornerRadius, bottom - cornerRadius, right, bottom), 0.0f, 90.0f);
        _path.ArcTo(new RectF(left, bottom - cornerRadius, left + cornerRadius, bottom), 90.0f, 90.0f);
        _path.ArcTo(new RectF(left, top, left + cornerRadius, top + cornerRadius), 180.0f, 90.0f);
        _path.Close();

        //construct rounded triangular arrow
        int rawArrowMargin = 20;
        // The arrow is centered 20 pixels above the label's bottom edge, so its upper part
        // overlaps the rectangle. With a radius of 10, the tip reaches arrowHeightMargin + 10 from
        // that center, which is arrowHeightMargin - 10 below the label.
        float arrowHeight = arrowHeightMargin + rawArrowMargin;
        ConstructRoundedTriangle(thumbPos, bottom - rawArrowMargin, arrowHeight, 10.0f);
        //finally redraw

        this.Invalidate();
    }

    public override void Draw(Canvas? canvas)
    {
        // Both paths share one paint and are drawn after the base drawing, the arrow first.
        base.Draw(canvas);
        //draw arrow
        canvas?.DrawPath(_roundedTriangle!, _paint!);

        //draw label
        canvas?.DrawPath(_path!, _paint!);
    }

    private void ConstructRoundedTriangle(float centerX, float centerY, float arrowHeight, float cornerRadius)
    {
        _roundedTriangle!.Reset();

        float arcAnglePerCorner = 60.0f;
        // Each corner's arc center sits cornerRadius/sin30, or 2 × cornerRadius, inside the apex.
        // For example, an arrowHeight of 50 with a radius of 10 gives corner centers 30 from the
        // center and tips 40 out.
        double distanceToCenterFromCornerCenter = arrowHeight - (cornerRadius / Sin30);

        float[] cornerAngles = new float[3] { 0.0f, 120.0f, 240.0f };
        double[] cornerCosValues = new double[3] { Cos0, Cos120, Cos240 };
        double[] cornerSinValues = new double[3] { Sin0, Sin120, Sin240 };

        for (int i = 0; i < 3; ++i)
        {
            float cornerCenterX = (float)(centerX + (distanceToCenterFromCornerCenter * cornerCosValues[i]));
            float cornerCenterY = (float)(centerY + (distanceToCenterFromCornerCenter * cornerSinValues[i]));

            RectF arcRect = new RectF();
            arcRect.Set(cornerCenterX - cornerRadius, cornerCenterY - cornerRadius, cornerCenterX + cornerRadius,
                cornerCenterY + cornerRadius);
            // This adds a 60-degree arc centered on the corner's direction, such as -30 to 30 for
            // the first corner. ArcTo draws the straight side from the previous arc's end.
            _roundedTriangle.ArcTo(arcRect, (float)(cornerAngles[i] - (0.5 * arcAnglePerCorner)), arcAnglePerCorner);
        }

        _roundedTriangle.Close();

        //flipping
        Matrix flipMatrix = new Matrix();
        // Rotating 90 degrees clockwise about the center in y-down canvas coordinates turns the
        // 0-degree corner straight down, under thumbPos.
        flipMatrix.SetRotate(90f, centerX, centerY);

        _roundedTriangle.Transform(flipMatrix);
    }
}
