using System;

namespace NhSMTheme
{
    /// <summary>
    /// Thrown by ThemeManager.LoadTheme when a theme's resources cannot be loaded.
    /// </summary>
    class ThemeNotFoundException : Exception
    {
        public ThemeNotFoundException(string message) : base(message)
        {
        }
    }
}
