/*
 * Paint brush whose paint intent places TypeIds.BluePaint.
 */
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.PaintBrush
{
    public class BluePaintBrushObject : PaintBrushObject
    {
        public override TypeIds GetPaintTypeId() => TypeIds.BluePaint;
    }
}
