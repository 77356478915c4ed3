/*
 * Serializable shapes for people: clients, private and business client data, and persons and
 * companies with nested address and contact. The file also holds collaborators with their role and
 * branch, login input, and the credentials returned after login. Except for the login model, they
 * use public snake_case fields, not properties.
 */
using System;

[Serializable]
public class Cliente
{
    public int id;
    public string id_rut;
    public string nombre;
    public DateTime fecha_alta;
    public DateTime? fecha_baja;
    public bool estado;
    /// <summary>
    /// posee_credito and id_credito sit side by side, and nothing here keeps them consistent.
    /// </summary>
    public bool posee_credito;
    public int id_credito;
    public int id_tipoCliente;
    public string email;
    public string telefono_principal;
    public int id_direccion;
    public int id_contacto;
}

[Serializable]
public class DatosParticular
{
    public string id_rut;
    public string nombre;
    /// <summary>
    /// A string, not a DateTime, so the type enforces no date format.
    /// </summary>
    public string fecha_nacimiento;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

// Alta o modificación de cliente persona: los datos que ObtenerDatosPersona devuelve.
[Serializable]
public class ClienteParticular : DatosParticular { }

// Alta o modificación de cliente empresa: los datos que ObtenerDatosEmpresa devuelve.
[Serializable]
public class ClienteEmpresa
{
    public string id_rut;
    public string razon_social;
    public string giro;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

/// <summary>
/// Nests Direccion and Contacto, while ClienteEmpresa keeps the same values as flat fields.
/// </summary>
[Serializable]
public class Empresa
{
    public string rut_empresa;
    public string razon_social;
    public string giro;
    public Direccion direccion;
    public Contacto contacto;
}

[Serializable]
public class Direccion
{
    public string direccion;
    public string comuna;
    public string ciudad;
}

[Serializable]
public class Contacto
{
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
}

[Serializable]
public class Persona
{
    public string rut_persona;
    public string nombre_completo;
    public string fecha_nacimiento;
    /// <summary>
    /// Both the ids and the embedded Direccion and Contacto objects are held, and nothing keeps
    /// them in step.
    /// </summary>
    public int id_direccion;
    public int id_contacto;
    public Direccion Direccion;
    public Contacto Contacto;
}

[Serializable]
public class Cargo
{
    public int id;
    public string cargo;
}

[Serializable]
public class Colaborador
{
    public int id;
    public string rut_persona;
    public DateTime fecha_alta;
    public DateTime? fecha_baja;
    public string password;
    /// <summary>
    /// id_cargo and id_permisos are plain ints; Cargo below carries the role's name, while no
    /// object is embedded for permisos.
    /// </summary>
    public int id_cargo;
    public int id_permisos;
    public bool estado;
    public int id_sucursal;
    public Persona Persona;
    public Cargo Cargo;
    public Sucursal Sucursal;
}

// Alta o modificación de colaborador junto con su persona (sin id: alta).
[Serializable]
public class AltaColaboradorPersonaViewModel
{
    /// <summary>
    /// Nullable id; the nested Persona is sent with the collaborator in one body.
    /// </summary>
    public int? id;
    public string rut_persona;
    public string password;
    public int id_cargo;
    public int id_permisos;
    public bool estado;
    public int id_sucursal;
    public Persona Persona;
}

[Serializable]
public class LoginClientViewModel
{
    public string Rut { get; set; }
    public string Password { get; set; }
}

[Serializable]
public class CredencialesColaborador
{
    /// <summary>
    /// Alongside the token, cargo and sucursal arrive as display strings, and only the branch also
    /// has a numeric id.
    /// </summary>
    public string Token;
    public int id;
    public string nombre;
    public string cargo;
    public string sucursal;
    public int id_sucursal;
}
