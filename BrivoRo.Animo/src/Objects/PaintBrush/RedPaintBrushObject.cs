/*
 * Paint brush whose paint intent places TypeIds.RedPaint.
 */
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    public class RedPaintBrushObject : PaintBrushObject
    {
        public override TypeIds GetPaintTypeId() => TypeIds.RedPaint;
    }
}
