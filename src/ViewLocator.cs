/*
 * Maps any ViewModelBase to a control: "ViewModel" becomes "View" throughout its full type name
 * (TELTAFEN.ViewModels.MainViewModel gives TELTAFEN.Views.MainView), built with its parameterless
 * constructor, else a "Not Found" text.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using TELTAFEN.ViewModels;

namespace TELTAFEN;

public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        if (data is null)
            return null;

        var name = data.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
            return (Control)Activator.CreateInstance(type)!;

        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
