/*
 * A named, optionally described rectangle whose three properties pass every assignment through
 * SetProperty from BaseNotifyPropertyChanged. The public constructors take either a RectangleF,
 * left, top, width and height, or only width and height placed at the origin; double values are
 * narrowed to float.
 */
using System.Drawing;
using Ikc5.TypeLibrary;

namespace Jalverel.Client_v1._0 
{
    public class ScreenRectangle : BaseNotifyPropertyChanged
    {
        #region Fields

        private string _name;
        private string _description;
        private RectangleF _bounds;
        #endregion



        #region Constructor

        /// <summary>
        /// Gives an empty name and empty bounds, and leaves Description null.
        /// </summary>
        protected ScreenRectangle()
        {
            Name = string.Empty;
            Bounds = new RectangleF();
        }



        /// <summary>
        /// Assigns through the properties, not the fields, so construction also goes through
        /// SetProperty.
        /// </summary>
        public ScreenRectangle(string name, RectangleF bounds, string description = null)
        {
            Name = name;
            Bounds = bounds;
            Description = description;
        }



        public ScreenRectangle(string name, double left, double top, double width, double height, string description = null) : this(name, new RectangleF((float)left, (float)top, (float)width, (float)height), description)
        {
        }



        public ScreenRectangle(string name, double width, double height, string description = null) : this(name, new RectangleF(0, 0, (float)width, (float)height), description)
        {
        }
        #endregion



        #region Properties

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }



        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }



        public RectangleF Bounds
        {
            get => _bounds;
            set => SetProperty(ref _bounds, value);
        }
        #endregion



        #region Methods

        public void SetSize(double width, double height)
        {
            // RectangleF is a struct, so the location is kept and a whole new value is assigned,
            // which lets the Bounds setter see the change.
            Bounds = new RectangleF(Bounds.Location, new SizeF((float)width, (float)height));
        }
        #endregion
    }
}
