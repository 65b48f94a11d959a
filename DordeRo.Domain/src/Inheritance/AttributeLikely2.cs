/*
 * Declares two attributes usable on any target. Each stores its single constructor argument in a
 * readonly field: a RenderChart flag or a DisplayName string.
 */
using System;

namespace DordeRo.Domain.Inheritance
{
    [AttributeUsage(AttributeTargets.All)]
    public class RenderOptimizationChartAttribute : Attribute
    {
        public readonly bool RenderChart;

        public RenderOptimizationChartAttribute(bool renderChart)
        {
            RenderChart = renderChart;
        }
    }


    [AttributeUsage(AttributeTargets.All)]
    public class DisplayNameAttribute : Attribute
    {
        public readonly string DisplayName;

        public DisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }
    }
}
