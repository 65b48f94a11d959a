/*
 * Application subclass exposing one settable MainApplicationData instance.
 */
using DordeRo.Domain.Data;
using System.Windows;

namespace DordeRo.Domain.Inheritance
{
    public class ApplicationDS : Application
    {
        public MainApplicationData GlobalData { get; set; }
    }
}
