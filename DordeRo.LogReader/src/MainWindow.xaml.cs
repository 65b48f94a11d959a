/*
 * Creates the main window and, after its content first renders, passes the window's log messenger
 * to the log reader view to initialize it.
 */
using DordeRo.Domain.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.LogReader;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    internal LogMessenger Log = new LogMessenger("LogReader");

    public MainWindow()
    {
        InitializeComponent();
        this.ContentRendered += MainWindow_ContentRendered;
    }

    private void MainWindow_ContentRendered(object? sender, EventArgs e)
    {
        ViewLogReader.Initialize(Log);
    }
}
