/*
 * Contract for a cloneable painter that can be reset and that paints onto a Graphics, given a
 * Region.
 */
namespace Common
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public interface IPainter : ICloneable
    {
        IPainter CreateCopy();
        void Reset();
        void Paint(Graphics g, Region r);

        BusyBar BusyBar { get; set; }
    }
}
