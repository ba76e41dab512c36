-- Product tables of the point-of-sale database xdb, as the export reads them and the import updates them.
CREATE TABLE IF NOT EXISTS familias (
  codigo INT PRIMARY KEY,
  descricao VARCHAR(100),
  posicaofront INT
);

CREATE TABLE IF NOT EXISTS subfamilias (
  codigo INT PRIMARY KEY,
  descricao VARCHAR(100),
  familia INT,
  posicao INT
);

CREATE TABLE IF NOT EXISTS produtos (
  codigo INT PRIMARY KEY,
  descricao VARCHAR(100),
  familia INT,
  subfam INT,
  unidade VARCHAR(20),
  iva DECIMAL(5,2),
  iva2 DECIMAL(5,2),
  ivacompra DECIMAL(5,2),
  referencia VARCHAR(50),
  codbarras VARCHAR(50),
  precovenda DECIMAL(12,2),
  precocompra DECIMAL(12,2),
  isencao INT,
  pvp2 DECIMAL(12,2),
  ordem INT,
  balanca INT,
  pvp3 DECIMAL(12,2),
  pvp4 DECIMAL(12,2),
  pvp5 DECIMAL(12,2),
  codigopp VARCHAR(50),
  cozinha INT,
  retalho INT
);
