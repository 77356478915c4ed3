using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Levanta el servidor sustituto, arma una sola escena del host y deja, con órdenes del host, una plaza,
/// una sucursal con su caja, un cajero y un administrador, con el cajero dentro y la sucursal y la caja elegidas.
/// </summary>
public sealed class Entorno : IDisposable
{
    public const string RutCajero = "11111111-1", RutAdmin = "22222222-2", Clave = "clave123";
    readonly Process servidor;
    public Escena Escena;
    public Comandos Comandos;
    public int IdPlaza, IdSucursal, IdCaja, IdCajero, IdAdmin;
    public CredencialesColaborador Cajero;
    public Sucursal Sucursal;
    public Caja Caja;

    public Entorno()
    {
        var raiz = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(raiz.FullName, "Pos.slnx"))) raiz = raiz.Parent;
        string dir = Path.Combine(raiz.FullName, "stubs", "Server");
        if (Responde()) throw new InvalidOperationException("el puerto 32771 ya está ocupado: detenga el otro servidor");
        servidor = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(dir, "bin", "Debug", "net10.0", "Server.dll")}\" \"{Path.Combine(dir, "seed.json")}\"")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        servidor.BeginOutputReadLine();
        servidor.BeginErrorReadLine();
        for (var fin = DateTime.Now.AddSeconds(60); !Responde(); Thread.Sleep(200))
            if (DateTime.Now > fin || servidor.HasExited) { Dispose(); throw new TimeoutException("el servidor no responde en el puerto 32771"); }

        try { Preparar(); }
        catch { Dispose(); throw; }
    }

    void Preparar()
    {
        ApiController.Instance = null;
        Escena = new Escena();
        Comandos = new Comandos(Escena, TextWriter.Null);
        Api("AltaOModificacionPlaza", new AltaOModificacionPlazaViewModel { NombrePlaza = "Plaza Central" });
        Api("ListarPlazas");
        IdPlaza = Dm.Plazas.Last(p => p.NombrePlaza == "Plaza Central").Id;
        IdSucursal = NuevaSucursal("Sucursal Centro");
        Api("ActualizarCaja", new CajaViewModel { NombreCaja = "Caja 1", IdSucursal = IdSucursal });
        Api("DarAltaOModificarColaborador", Colaborador(RutCajero, "Carla Cajera", 2, IdSucursal));
        Api("DarAltaOModificarColaborador", Colaborador(RutAdmin, "Andrés Admin", 1, IdSucursal));
        Api("LoginColaborador", Login(RutAdmin));
        IdAdmin = Dm.Credenciales.id;
        Api("LoginColaborador", Login(RutCajero));
        Correr($@"abrir CambioDeSucursal
elegir CambioDeSucursal.PlazasDropdown {IdPlaza}
elegir CambioDeSucursal.SucursalDropdown {IdSucursal}
clic CambioDeSucursal.CambiarSucursal
cerrar CambioDeSucursal");
        Correr($@"abrir CambioDeCaja
elegir CambioDeCaja.CajasDropdown {Dm.cajasConsultadas.Single().Id}
clic CambioDeCaja.CambiarCaja
cerrar CambioDeCaja");
        (Cajero, Sucursal, Caja) = (Dm.Credenciales, Dm.sucursalActual, Dm.CajaActual);
        (IdCajero, IdCaja) = (Cajero.id, Caja.Id);
    }

    public static DataManager Dm => DataManager.Instance;

    /// <summary>Da de alta una sucursal en la plaza del entorno y devuelve su id, ya listada en DataManager.</summary>
    public int NuevaSucursal(string nombre, int idPlaza = 0)
    {
        Api("ActualizarSucursal", new SucursalView
        {
            Nombre = nombre, IdPlaza = idPlaza == 0 ? IdPlaza : idPlaza,
            Direccion = new Direccion { direccion = "Av. Uno 100", comuna = "Centro", ciudad = "Santiago" },
            Contacto = new Contacto { telefono_principal = "221234567", email = "sucursal@taller.cl" }
        });
        Api("ListarSucursales");
        return Dm.sucursales.Last(s => s.Nombre == nombre).id;
    }

    public static LoginClientViewModel Login(string rut, string clave = Clave) => new LoginClientViewModel { Rut = rut, Password = clave };

    /// <summary>Un colaborador (cargo 1 administrador, 2 cajero) con su persona.</summary>
    public static AltaColaboradorPersonaViewModel Colaborador(string rut, string nombre, int cargo, int idSucursal) => new AltaColaboradorPersonaViewModel
    {
        rut_persona = rut, password = Clave, id_cargo = cargo, estado = true, id_sucursal = idSucursal,
        Persona = new Persona
        {
            rut_persona = rut, nombre_completo = nombre, fecha_nacimiento = "1990-05-01",
            Direccion = new Direccion { direccion = "Calle 1", comuna = "Centro", ciudad = "Santiago" },
            Contacto = new Contacto { telefono_principal = "911111111", email = rut + "@taller.cl" }
        }
    };

    /// <summary>Corre las órdenes, una por línea, y devuelve todas las líneas que dejaron.</summary>
    public List<string> Correr(string ordenes) => ordenes.Split('\n').SelectMany(l => Comandos.Ejecutar(l)).ToList();

    /// <summary>Llama a ApiController con los argumentos escritos en JSON, como los recibe el host.</summary>
    public List<string> Api(string metodo, params object[] args) =>
        Correr($"api {metodo} " + string.Join(" ", args.Select(a => JsonConvert.SerializeObject(a))));

    static bool Responde()
    {
        try { using (var c = new TcpClient()) { c.Connect("localhost", 32771); return true; } }
        catch (SocketException) { return false; }
    }

    public void Dispose()
    {
        if (!servidor.HasExited) servidor.Kill();
        servidor.WaitForExit(10000);
        servidor.Dispose();
    }
}

[CollectionDefinition("Pos")]
public class ColeccionPos : ICollectionFixture<Entorno> { }

/// <summary>Base de las pruebas que usan el entorno: vuelve a la sesión del cajero, corre órdenes del host y revisa lo que dejan.</summary>
[Collection("Pos")]
public abstract class Prueba
{
    protected readonly Entorno E;
    protected static DataManager Dm => DataManager.Instance;

    protected Prueba(Entorno e)
    {
        E = e;
        (Dm.Credenciales, Dm.sucursalActual, Dm.CajaActual) = (e.Cajero, e.Sucursal, e.Caja);
    }

    protected List<string> R(string ordenes) => E.Correr(ordenes);
    protected List<string> Api(string metodo, params object[] args) => E.Api(metodo, args);

    /// <summary>Pulsa un botón: el método público de una pantalla o componente, con sus argumentos en JSON.</summary>
    protected List<string> Clic(string ruta, params object[] args) =>
        R($"clic {ruta} " + string.Join(" ", args.Select(a => JsonConvert.SerializeObject(a))));

    /// <summary>Lo que muestra "ver ruta", en una sola línea.</summary>
    protected string T(string ruta) => string.Join("\n", R("ver " + ruta));

    /// <summary>Lo que muestra "ver ruta" de un objeto o lista, leído como JSON.</summary>
    protected JToken V(string ruta) => JToken.Parse(T(ruta));

    /// <summary>Una sucursal nueva de la plaza, elegida como la actual de esta prueba.</summary>
    protected int SucursalPropia(string nombre)
    {
        int id = E.NuevaSucursal(nombre);
        Clic("DataManager.AsignarSucursal", id);
        return id;
    }

    /// <summary>El alta de un documento del tipo dado en la sucursal elegida, con un ítem por precio.</summary>
    protected AltaOModificacionDocumentoViewModel NuevoDocumento(int tipo, string receptor, string rut, params decimal[] precios)
    {
        decimal total = precios.Sum(), neto = Math.Round(total / 1.19m);
        return new AltaOModificacionDocumentoViewModel
        {
            RutReceptor = rut, NombreReceptor = receptor, IdVendedor = E.IdCajero, NombreVendedor = "Carla Cajera",
            Neto = neto, Iva = total - neto, Total = total, IdTipoDocumento = tipo, IdSucursal = Dm.sucursalActual.id, IdTipoCliente = 1,
            ListaItem = new ListaItem
            {
                Items = precios.Select((p, i) => new Item
                { Codigo = 900 + i, Descripcion = "Ítem " + (i + 1), Cantidad = 1, PrecioUnitario = p, ValorTotal = p, IdTipoItem = 2, Estado = true }).ToList()
            }
        };
    }

    /// <summary>Crea el documento y lo devuelve como quedó en documentoConsultado.</summary>
    protected Documento Documento(int tipo, string receptor, string rut, params decimal[] precios)
    {
        Api("CrearOModificarDocumento", NuevoDocumento(tipo, receptor, rut, precios));
        return Dm.documentoConsultado;
    }

    protected static ImporteViewModel Importe(int tipo, decimal monto, string comprobante = null) =>
        new ImporteViewModel { IdTipoPago = tipo, Monto = monto, NumeroComprobante = comprobante };

    /// <summary>Paga el documento en la caja elegida con los importes dados.</summary>
    protected List<string> Pagar(Documento d, params ImporteViewModel[] importes) => Api("RegistrarPagoYActualizarDocumento", new PagoViewModel
    {
        IdDocumento = d.Id.Value, IdCaja = Dm.CajaActual.Id, IdColaborador = E.IdCajero, IdSucursal = d.IdSucursal, IdEstadoPago = 2, TotalPagado = d.Total,
        Total = d.Total, Neto = d.Neto, IVA = d.Iva, IdTipoDocumento = d.IdTipoDocumento, IdVendedor = d.IdVendedor, Importes = importes.ToList()
    });

    /// <summary>Un cliente particular con crédito de ese cupo, del que ya usó lo indicado; queda consultado en DataManager.</summary>
    protected CreditoCliente Credito(string rut, string nombre, decimal cupo, decimal usado = 0)
    {
        Api("AltaClienteParticular", new ClienteParticular
        { id_rut = rut, nombre = nombre, fecha_nacimiento = "1985-03-04", direccion = "Calle 2", comuna = "Centro", ciudad = "Santiago", telefono_principal = "912345678", email = rut + "@correo.cl" });
        Api("ConsultarCliente", rut);
        Api("ActualizarEstadoCreditoClienteAPI", Dm.clienteConsultado.id, true, E.IdCajero, E.IdSucursal);
        Api("ConsultarCreditoPorRut", rut);
        int id = Dm.CreditoClienteConsultado.IdCredito;
        Api("ActualizarCupoCredito", new ActualizarCupoCreditoViewModel { IdCredito = id, Monto = cupo, Comentario = "Cupo inicial", IdCajero = E.IdCajero, IdSucursal = E.IdSucursal });
        if (usado > 0) Api("UsarCupoCredito", new UsarCupoCreditoViewModel { IdCredito = id, Monto = usado, Comentario = "Compra", IdCajero = E.IdCajero, IdSucursal = E.IdSucursal });
        Api("ConsultarCreditoPorRut", rut);
        return Dm.CreditoClienteConsultado;
    }

    /// <summary>Cada línea esperada aparece en la salida.</summary>
    protected static void Tiene(List<string> salida, params string[] lineas)
    {
        foreach (var l in lineas)
            Assert.True(salida.Contains(l), $"falta \"{l}\" en:\n{string.Join("\n", salida)}");
    }

    /// <summary>Alguna línea empieza así (para los montos que el código formatea con la cultura del equipo).</summary>
    protected static void Empieza(List<string> salida, string inicio) =>
        Assert.True(salida.Any(l => l.StartsWith(inicio)), $"ninguna línea empieza con \"{inicio}\" en:\n{string.Join("\n", salida)}");

    protected static void NoTiene(List<string> salida, params string[] lineas)
    {
        foreach (var l in lineas)
            Assert.False(salida.Contains(l), $"sobra \"{l}\" en:\n{string.Join("\n", salida)}");
    }
}
