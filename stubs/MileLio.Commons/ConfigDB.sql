-- The host's configuration table (stand-in schema): one value per key, such as TALINK_SECUENCIAL.
CREATE TABLE IF NOT EXISTS configuracion
(
    clave varchar(100) PRIMARY KEY,
    valor varchar(255) NOT NULL
);
