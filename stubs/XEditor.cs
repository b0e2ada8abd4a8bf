// Stand-in for the host SDK (BelneVel.PlugIn.XEditor): the program editor plug-in and its buffer.
using System;

namespace BelneVel.PlugIn.XEditor
{
  /// <summary>Free (Reset): no program open for editing.</summary>
  public enum EditModes { Free, Change, Reset = Free }

  public class EditModeChangedEventArgs : EventArgs
  {
  }

  public delegate void EditModeChangedEventHandler(object sender, EditModeChangedEventArgs ea);

  public interface IXEditor
  {
    EditModes EditMode { get; }
    event EditModeChangedEventHandler EditModeChanged;
    void OpenBuffer(string path, EditModes editMode);
  }

  /// <summary>The editor: opening a buffer keeps its path and puts the editor in the mode asked.</summary>
  public class ProgramEditor : IXEditor
  {
    public EditModes EditMode { get; private set; }
    public string BufferPath { get; private set; }
    public event EditModeChangedEventHandler EditModeChanged;

    public void OpenBuffer(string path, EditModes editMode)
    {
      BufferPath = path;
      EditMode = editMode;
      EditModeChanged?.Invoke(this, new EditModeChangedEventArgs());
    }

    /// <summary>Closes the buffer, as the editor does when the robot program is cancelled: the editor is in Reset.</summary>
    public void CloseBuffer()
    {
      BufferPath = null;
      EditMode = EditModes.Reset;
      EditModeChanged?.Invoke(this, new EditModeChangedEventArgs());
    }
  }
}
