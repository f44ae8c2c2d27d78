/*
 * A control that repaints itself ten times a second and leaves all drawing to a pluggable painter.
 * Setting Painter links the painter back to this bar and resets it, timer ticks invalidate the
 * control, and OnPaint passes the painter a region covering the client area.
 */
namespace Common
{
    using System.Drawing;
    using System.Windows.Forms;

    public class BusyBar : Control
    {
        private readonly Timer timer = new Timer();
        private IPainter painter;

        public BusyBar()
        {
            timer.Interval = 100;
            // Ticks only invalidate; drawing happens later in OnPaint.
            timer.Tick += (sender, e) => Invalidate();
            timer.Start();
        }

        public IPainter Painter
        {
            get
            {
                return painter;
            }

            set
            {
                painter = value;
                // A null painter is accepted, and the bar then paints only its base background.
                if (painter != null)
                {
                    painter.BusyBar = this;
                    painter.Reset();
                }

                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (painter != null)
            {
                // The region is disposed right after Paint returns, so the painter must not keep
                // it.
                using (var region = new Region(ClientRectangle))
                {
                    painter.Paint(e.Graphics, region);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
