/*
 * Read-only contract for an open 2D CAD project, exposing its database, temporary geometry,
 * settings, vertex connections, location, title and units; only ActiveOperation can also be set.
 */
namespace LORRAVIA {
    public interface ICAD2DProject : LORRAVIA.AppActions.IAppActionManagerContainer
    {
        CAD2DDatabase Database { get; }

        CAD2DTemporaryGeometry TemporaryGeometry { get; }

        CAD2DProjectSettings ProjectSettings { get; }

        ConnectedVertices VertexConnections { get; }

        string Location { get; }

        string Title { get; }

        string ActiveOperation { get; set; }

        Units Units { get; }
        
    }

}
