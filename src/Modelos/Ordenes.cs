/*
 * Serializable shapes for work orders: the full order record, which repeats vehicle and client
 * fields next to its own, the vehicle itself, two per-service rows under the SP namespace, and
 * create and lookup requests in the global namespace. An order refers to its item list both by
 * IdListaItem and by the embedded Carro ListaItem. The types carry no logic. Each repeated field
 * is copied in by whoever fills the object, and nothing keeps the copies equal.
 */
using System;

namespace DatosWeb.Entidades
{
    [Serializable]
    public class OrdenDeTrabajo
    {
        /// <summary>
        /// Raw bytes carried with the order; AltaOrdenDeTrabajoViewModel has no matching field, so
        /// a create or update request cannot carry it.
        /// </summary>
        public byte[] VersionOrdenTrabajo { get; set; }
        public int Id { get; set; }
        public int IdCliente { get; set; }
        public int IdVehiculo { get; set; }
        public int IdEstadoOT { get; set; }
        public int IdListaItem { get; set; }
        public int IdSupervisor { get; set; }
        public int IdSucursal { get; set; }
        public string Comentario { get; set; }
        public string ComentarioSalida { get; set; }
        /// <summary>
        /// FechaEntrada and FechaModificacion are non-nullable and read DateTime.MinValue if unset,
        /// while FechaSalida and HoraInicio may be null.
        /// </summary>
        public DateTime FechaEntrada { get; set; }
        public DateTime? FechaSalida { get; set; }
        public DateTime FechaModificacion { get; set; }
        public DateTime? HoraInicio { get; set; }
        public int TiempoEstimado { get; set; }
        public decimal ValorServicios { get; set; }
        public int NumeroOrden { get; set; }
        public string RutCliente { get; set; }
        public int IdTipoCliente { get; set; }
        public int? NumeroDocumento { get; set; }
        /// <summary>
        /// Patente through Delantera, with ProximoServicio, repeat Vehiculo's fields; Kilometraje,
        /// Year and ProximoServicio are non-nullable here but nullable in Vehiculo, so unset they
        /// read 0 rather than null.
        /// </summary>
        public string Patente { get; set; }
        public int Kilometraje { get; set; }
        public int KilometrajeSalida { get; set; }
        public string Marca { get; set; }
        public short Year { get; set; }
        public string Version { get; set; }
        public string Modelo { get; set; }
        public string Motor { get; set; }
        public string Chassis { get; set; }
        public string Color { get; set; }
        public string Faire { get; set; }
        public string Faceite { get; set; }
        public string FCabina { get; set; }
        public string FComb { get; set; }
        public string Trasera { get; set; }
        public string Delantera { get; set; }
        public int ProximoServicio { get; set; }
        public string Solicitante { get; set; }
        public int? IdEstadoNotificacionOT { get; set; }
        /// <summary>
        /// Typed as the global ListaItem, so it has the same item structure as a document's list.
        /// </summary>
        public ListaItem Carro { get; set; }
    }

    [Serializable]
    public class Vehiculo
    {
        public int Id { get; set; }
        public string Patente { get; set; }
        public int? Kilometraje { get; set; }
        public string Marca { get; set; }
        public short? Year { get; set; }
        public string Version { get; set; }
        public string Modelo { get; set; }
        public string Motor { get; set; }
        public string Chassis { get; set; }
        public string Color { get; set; }
        public string Faire { get; set; }
        public string Faceite { get; set; }
        /// <summary>
        /// Spelled Fcabina and Fcomb here but FCabina and FComb in OrdenDeTrabajo.
        /// </summary>
        public string Fcabina { get; set; }
        public string Fcomb { get; set; }
        public string Trasera { get; set; }
        public string Delantera { get; set; }
        public int? ProximoServicio { get; set; }
    }
}

namespace DatosWeb.Entidades.SP
{
    /// <summary>
    /// Per-service row for an order; ServicioRealizado below repeats every field of it instead of
    /// inheriting.
    /// </summary>
    [Serializable]
    public class OperadorServicio
    {
        public int Id { get; set; }
        public int IdOT { get; set; }
        public int IdServicio { get; set; }
        public int IdOperador { get; set; }
        public int IdEstadoServicio { get; set; }
        public decimal ValorServicio { get; set; }
        public string NombreServicio { get; set; }
        public DateTime? Fecha { get; set; }
    }

    [Serializable]
    public class ServicioRealizado
    {
        public int Id { get; set; }
        public int IdOT { get; set; }
        public int IdServicio { get; set; }
        public int IdOperador { get; set; }
        public int IdEstadoServicio { get; set; }
        public decimal ValorServicio { get; set; }
        public string NombreServicio { get; set; }
        public DateTime? Fecha { get; set; }
        public string Descripcion { get; set; }
        /// <summary>
        /// Precio sits beside ValorServicio; both are stored and neither is derived from the other.
        /// </summary>
        public decimal Precio { get; set; }
        public int IdSucursal { get; set; }
        public int? Minutos { get; set; }
        public int? IdTipoServicio { get; set; }
        /// <summary>
        /// A double? here, while Servicio.BonificacionPorcentaje is float?; BonificacionValor and
        /// BonificacionTotal are nullable in Servicio but plain decimals here.
        /// </summary>
        public double? BonificacionPorcentaje { get; set; }
        public decimal BonificacionValor { get; set; }
        public decimal BonificacionTotal { get; set; }
        public string CodigoInterno { get; set; }
    }
}

// Alta o modificación de OT (sin Id: alta); vehículo, cliente, carro y número los une el servidor.
[Serializable]
public class AltaOrdenDeTrabajoViewModel
{
    /// <summary>
    /// Lacks FechaModificacion, which OrdenDeTrabajo carries.
    /// </summary>
    public int? Id { get; set; }
    public int IdCliente { get; set; }
    public int IdVehiculo { get; set; }
    public int IdEstadoOT { get; set; }
    public int IdListaItem { get; set; }
    public int IdSupervisor { get; set; }
    public int IdSucursal { get; set; }
    public string Comentario { get; set; }
    public string ComentarioSalida { get; set; }
    public DateTime FechaEntrada { get; set; }
    public DateTime? FechaSalida { get; set; }
    public DateTime? HoraInicio { get; set; }
    public int TiempoEstimado { get; set; }
    public decimal ValorServicios { get; set; }
    public int Kilometraje { get; set; }
    public int KilometrajeSalida { get; set; }
    public int ProximoServicio { get; set; }
    public string Solicitante { get; set; }
    public int? IdEstadoNotificacionOT { get; set; }
}

[Serializable]
public class IdOrdenTrabajoViewModel
{
    public int IdOrdenTrabajo { get; set; }
}

[Serializable]
public class IdOperarioViewModel
{
    public int IdOperario { get; set; }
}

[Serializable]
public class IdVehiculoViewModel
{
    public int IdVehiculo { get; set; }
}

[Serializable]
public class TraerVehiculoViewModel
{
    public string Patente { get; set; }
}

[Serializable]
public class ServiciosOperadorSucursalViewModel
{
    public int IdOperador { get; set; }
    public int IdSucursal { get; set; }
}
