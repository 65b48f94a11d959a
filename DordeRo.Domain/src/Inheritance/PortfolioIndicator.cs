using DordeRo.Domain.Enums;
using System;
using System.Linq;
using System.Windows.Shapes;
using Ellipse = System.Windows.Shapes.Ellipse;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace DordeRo.Domain.Inheritance
{
    /// <summary>
    /// Each concrete indicator must be listed in both the ZeroFormatter union and XmlInclude, or
    /// the binary and XML portfolio caches cannot round-trip it through this abstract type.
    /// </summary>
    [ZeroFormatter.Union(typeof(Analysis.PortfolioAnalysis.PortfolioIndicators.PIndicatorMPBreadth))]
    [System.Xml.Serialization.XmlInclude(typeof(Analysis.PortfolioAnalysis.PortfolioIndicators.PIndicatorMPBreadth))]
    public abstract class PortfolioIndicator
    {
        /// <summary>
        /// Tipo de la regla
        /// </summary>
        [ZeroFormatter.UnionKey]
        public abstract Enums.PortfolioIndicators Type { get; set; }

        /// <summary>
        /// Nombre que aparecera en la UI una vez inicialice la estrategia
        /// </summary>
        [ZeroFormatter.IgnoreFormat]
        public virtual string GeneralTitle { get; set; }

        /// <summary>
        /// Nombre a mostrar
        /// </summary>
        [ZeroFormatter.Index(1)]
        public virtual string DisplayTitle { get; set; }
    }
}
