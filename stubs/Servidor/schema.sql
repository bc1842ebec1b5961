-- Stand-in of the back-office server: tables and columns the app's SQL names (load into the database named by nomebd / esquema).
-- MariaDB. Checked column by column against the SQL in src (aComunic.cs, publico.cs, aconferencia.cs, operacoes.cs).
-- No CREATE DATABASE / USE: setup.sh creates the database and loads
-- this file into it (mariadb DBNAME < schema.sql).
--   * Column ORDER matters for grade (read by position) and for recebimentos, carregamento_vendas,
--     carregamento_recebidos and the aux_x* tables (written by INSERT ... SELECT without a column list).
--   * Ids in the seller ranges (vendedor * 100000000 + n) are BIGINT.
--   * Every column has a default, so the app's partial INSERTs pass in strict mode; columns the app parses
--     without a DBNull check are NOT NULL. Text columns the app does not trim are kept wide.
--   * TINYINT(1) columns come back from MySql.Data as Boolean (the app never reads one by value).
--   * Keep backslash escapes on (no NO_BACKSLASH_ESCAPES): the app escapes \ and ''.

-- ------------------------------------------------------------------ company / config
CREATE TABLE filiais (                       -- aComunic.cs:1099/1103 (read by position 0..11 + names)
  Filial        INT          NOT NULL,       -- [0] Convert.ToInt32(ToString())
  RazaoSocial   VARCHAR(60)  NOT NULL DEFAULT '',
  NomeFantasia  VARCHAR(60)  NOT NULL DEFAULT '',
  CEP           INT          NOT NULL DEFAULT 0,   -- [3] string.Format("{0:00000000}") -> numeric expected
  Endereco      VARCHAR(60)  NOT NULL DEFAULT '',
  Numero        VARCHAR(10)  NOT NULL DEFAULT '',
  Complemento   VARCHAR(30)  NOT NULL DEFAULT '',
  Bairro        VARCHAR(30)  NOT NULL DEFAULT '',
  Cidade        VARCHAR(30)  NOT NULL DEFAULT '',
  UF            CHAR(2)      NOT NULL DEFAULT '',
  CNPJ          VARCHAR(18)  NOT NULL DEFAULT '',
  Telefones     VARCHAR(60)  NOT NULL DEFAULT '',  -- [11]
  CodCidade     INT          NOT NULL DEFAULT 0,   -- long.Parse -> must not be NULL (IBGE code)
  PRIMARY KEY (Filial)
) ENGINE=InnoDB;

CREATE TABLE controlenfe (                   -- LEFT JOIN in aComunic.cs:1099
  Filial     INT      NOT NULL,
  LogoSalvo  LONGTEXT NULL,                  -- read with .ToString(): must be TEXT (base64), not BLOB
  PRIMARY KEY (Filial)
) ENGINE=InnoDB;

CREATE TABLE conf_gerais (                   -- aComunic.cs:1128 (API path only)
  Filial        INT           NOT NULL,      -- a row MUST exist for the configured filial
  JurosMensais  DECIMAL(9,4)  NOT NULL DEFAULT 0,  -- double.Parse(ToString())
  PRIMARY KEY (Filial)
) ENGINE=InnoDB;

CREATE TABLE carteiras (                     -- aComunic.cs:1172  SELECT * FROM carteiras
  Carteira   INT          NOT NULL,          -- long.Parse
  Descricao  VARCHAR(40)  NOT NULL DEFAULT '',
  Sigla      CHAR(3)      NOT NULL DEFAULT '', -- VIS PIX CRD CDB CHQ PRZ CRP VAL (mapped to movtocaixa.Movto)
  PRIMARY KEY (Carteira)
) ENGINE=InnoDB;

CREATE TABLE contas (                        -- aComunic.cs:1993/2015/2025 (cash account 'VENDAS ANDROID')
  Conta      INT          NOT NULL AUTO_INCREMENT,  -- inserted as 0 -> needs AUTO_INCREMENT
  Descricao  VARCHAR(60)  NOT NULL DEFAULT '',
  Detalhes   TEXT         NULL,
  PRIMARY KEY (Conta),
  KEY ix_contas_descricao (Descricao)
) ENGINE=InnoDB;

-- ------------------------------------------------------------------ clients
CREATE TABLE fp (                            -- payment terms; LEFT JOIN fp f ON c.SemImp = f.Id
  Id       INT          NOT NULL,
  Venctos  VARCHAR(60)  NULL,                -- e.g. '30/60/90' (day offsets); NULL allowed (DBNull checked)
  PRIMARY KEY (Id)
) ENGINE=InnoDB;

CREATE TABLE clientes (                      -- read 306, written 1277 (UPDATE) / 1440 (INSERT)
  Cliente       BIGINT        NOT NULL,      -- app computes MAX(Cliente)+1 itself (no AUTO_INCREMENT needed)
  Nome          VARCHAR(50)   NOT NULL DEFAULT '',   -- app trims to 50
  Tipo          CHAR(1)       NOT NULL DEFAULT 'J',
  CPFCNPJ       VARCHAR(30)   NOT NULL DEFAULT '',   -- digits only when written by the app (not trimmed)
  RGIEST        VARCHAR(30)   NOT NULL DEFAULT '',   -- not trimmed by the app
  DDD           INT           NOT NULL DEFAULT 0,
  Telefone1     VARCHAR(50)   NOT NULL DEFAULT '',   -- app trims to 50
  Telefone2     VARCHAR(50)   NOT NULL DEFAULT '',
  Telefone3     VARCHAR(50)   NOT NULL DEFAULT '',
  CEP           INT           NOT NULL DEFAULT 0,    -- Convert.ToInt32(ItemArray[5]): numeric, NOT NULL
  Endereco      VARCHAR(50)   NOT NULL DEFAULT '',   -- app trims to 50
  Numero        VARCHAR(10)   NOT NULL DEFAULT '',   -- app trims to 10
  Complemento   VARCHAR(30)   NOT NULL DEFAULT '',   -- app trims to 30
  Bairro        VARCHAR(30)   NOT NULL DEFAULT '',   -- app trims to 30
  Cidade        VARCHAR(30)   NOT NULL DEFAULT '',   -- app trims to 30
  UF            CHAR(2)       NOT NULL DEFAULT '',   -- app trims to 2
  Limite        DECIMAL(15,2) NOT NULL DEFAULT 0,
  Suspenso      TINYINT(1)    NOT NULL DEFAULT 0,
  Notas         TEXT          NULL,
  EMail         VARCHAR(200)  NOT NULL DEFAULT '',   -- not trimmed by the app: keep wide
  SemImp        INT           NOT NULL DEFAULT 0,    -- used as FK to fp.Id (payment term) despite its name
  CodCidade     INT           NOT NULL DEFAULT 0,
  CodUF         INT           NOT NULL DEFAULT 0,
  Tabela        INT           NOT NULL DEFAULT 0,
  Rota          INT           NOT NULL DEFAULT 0,
  Fantasia      VARCHAR(50)   NOT NULL DEFAULT '',   -- app trims to 50
  TipoPreco     VARCHAR(10)   NOT NULL DEFAULT 'V',   -- 'V' varejo / 'A' atacado (app default 'V')
  DataCadastro  DATE          NULL,
  Obs           TEXT          NULL,
  Forn          TINYINT(1)    NOT NULL DEFAULT 0,
  TaxaEntrega   DECIMAL(15,2) NOT NULL DEFAULT 0,
  PRIMARY KEY (Cliente),
  KEY ix_clientes_cpfcnpj (CPFCNPJ),
  KEY ix_clientes_rota (Rota)
) ENGINE=InnoDB;

CREATE TABLE clientesporvendedor (           -- INSERT IGNORE -> needs a unique key on the pair
  Cliente   BIGINT NOT NULL,
  Vendedor  INT    NOT NULL,
  PRIMARY KEY (Cliente, Vendedor),
  KEY ix_cpv_vendedor (Vendedor)
) ENGINE=InnoDB;

CREATE TABLE clientescc (                    -- "obras" (job sites); read o.* 382, UPDATE 1546, INSERT 1621
  Id          BIGINT       NOT NULL,         -- app computes MAX(Id)+1 itself
  Cliente     BIGINT       NOT NULL DEFAULT 0,
  Descricao   VARCHAR(200) NOT NULL DEFAULT '',
  DataInicio  DATE         NULL,
  DataFim     DATE         NULL,
  Obs         TEXT         NULL,             -- XML '<local><endereco>..</endereco>...<pedido>..</pedido></local>'
  Ativo       TINYINT(1)   NOT NULL DEFAULT 1,
  Laves       INT          NOT NULL DEFAULT 0,  -- meaning unknown (always 0)
  PRIMARY KEY (Id),
  KEY ix_clientescc_cliente (Cliente)
) ENGINE=InnoDB;

CREATE TABLE cliccpedidos (                  -- order <-> job site link, aComunic.cs:2279
  ClienteCC  BIGINT      NOT NULL,
  Pedido     BIGINT      NOT NULL,           -- = vendas.Controle
  Data       DATE        NULL,
  Faturado   TINYINT(1)  NOT NULL DEFAULT 0,
  DataFat    DATE        NULL,
  NossoNo    VARCHAR(30) NOT NULL DEFAULT '',
  PRIMARY KEY (ClienteCC, Pedido)            -- GUESS (no key implied by the SQL)
) ENGINE=InnoDB;

-- ------------------------------------------------------------------ products
CREATE TABLE gruposprodutos (
  CodGrupo   INT          NOT NULL,
  Descricao  VARCHAR(60)  NOT NULL DEFAULT '',
  PRIMARY KEY (CodGrupo)
) ENGINE=InnoDB;

CREATE TABLE paraapp (                       -- groups published to the app (only used as a join filter)
  Grupo  INT NOT NULL,
  PRIMARY KEY (Grupo)
) ENGINE=InnoDB;

CREATE TABLE produtos (                      -- aComunic.cs:678 (ItemArray 0..7 + names CodProduto, NCM, PrecoCusto)
  CodProduto      BIGINT        NOT NULL,    -- [0] Convert.ToInt32 / long.Parse
  DescricaoCurta  VARCHAR(100)  NOT NULL DEFAULT '',
  CodGrupo        INT           NOT NULL DEFAULT 0,
  UnidadeVenda    VARCHAR(6)    NOT NULL DEFAULT 'UN',
  PrecoBaseVenda  DECIMAL(15,4) NOT NULL DEFAULT 0,   -- Convert.ToDouble: NOT NULL
  PrecoAtacado    DECIMAL(15,4) NOT NULL DEFAULT 0,
  PrecoCusto      DECIMAL(15,4) NOT NULL DEFAULT 0,
  Estoque         DECIMAL(15,3) NOT NULL DEFAULT 0,   -- decremented by exports (UPDATE produtos SET Estoque = Estoque - q)
  NCM             VARCHAR(10)   NOT NULL DEFAULT '',
  Filial          INT           NOT NULL DEFAULT 0,   -- 0 = every branch
  Inativo         TINYINT(1)    NOT NULL DEFAULT 0,
  PRIMARY KEY (CodProduto),
  KEY ix_produtos_grupo (CodGrupo)
) ENGINE=InnoDB;

CREATE TABLE prod_ualt (                     -- alternative unit; SELECT u.* (names Produto, PrecoV, PrecoA, Unidade, Fator)
  Produto  BIGINT        NOT NULL,
  Unidade  VARCHAR(6)    NOT NULL DEFAULT '',
  PrecoV   DECIMAL(15,4) NOT NULL DEFAULT 0,
  PrecoA   DECIMAL(15,4) NOT NULL DEFAULT 0,
  Fator    DECIMAL(15,6) NOT NULL DEFAULT 1,
  PRIMARY KEY (Produto)                      -- app keeps one alternative per product (local PK produto)
) ENGINE=InnoDB;

CREATE TABLE codbarras (                     -- SELECT u.* (names CodBarra, Produto)
  CodBarra  VARCHAR(30) NOT NULL,
  Produto   BIGINT      NOT NULL,
  PRIMARY KEY (CodBarra),
  KEY ix_codbarras_produto (Produto)
) ENGINE=InnoDB;

CREATE TABLE grade (                         -- SELECT * FROM grade: read ONLY BY POSITION
  Produto    BIGINT       NOT NULL,          -- [0] Convert.ToInt32       -- name GUESS
  Descricao  VARCHAR(100) NOT NULL DEFAULT '',  -- [1] string            -- name GUESS
  Sigla      VARCHAR(30)  NOT NULL DEFAULT '',  -- [2] string            -- name GUESS
  PRIMARY KEY (Produto, Sigla)               -- GUESS
) ENGINE=InnoDB;

CREATE TABLE prod_imagem (                   -- SELECT i.* (names Produto, Imagem, Imagem2)
  Produto  BIGINT   NOT NULL,
  Imagem   LONGTEXT NULL,                    -- base64 image text (ToString()); a BLOB would arrive as "System.Byte[]"
  Imagem2  LONGTEXT NULL,
  PRIMARY KEY (Produto)
) ENGINE=InnoDB;

CREATE TABLE estoques (                      -- UPDATE estoques SET Qtde = Qtde - q WHERE Produto AND Filial
  Produto  BIGINT        NOT NULL,
  Filial   INT           NOT NULL,
  Qtde     DECIMAL(15,3) NOT NULL DEFAULT 0,
  PRIMARY KEY (Produto, Filial)
) ENGINE=InnoDB;

CREATE TABLE movtoprodutos (                 -- stock movements
  CodMovimento  BIGINT        NOT NULL AUTO_INCREMENT,  -- explicit vendedor*1e8+n, or 0 (EnviarEmpenhos) -> AUTO_INCREMENT
  CodProduto    BIGINT        NOT NULL,
  Grade         VARCHAR(30)   NOT NULL DEFAULT '',
  Data          DATE          NULL,          -- EnviarEmpenhos sends 'yyyy-MM-dd HH:mm:ss' (MariaDB truncates with a Note)
  QtdeEntrada   DECIMAL(15,3) NOT NULL DEFAULT 0,
  VlrEntrada    DECIMAL(15,2) NOT NULL DEFAULT 0,
  QtdeSaida     DECIMAL(15,3) NOT NULL DEFAULT 0,
  VlrSaida      DECIMAL(15,2) NOT NULL DEFAULT 0,
  Operacao      VARCHAR(20)   NOT NULL DEFAULT '',   -- 'VENDA','VENDAS','EMPENHO','CARGA'
  Ponto         VARCHAR(10)   NOT NULL DEFAULT '',   -- 'PDV','EST'
  CadastroPor   BIGINT        NOT NULL DEFAULT 0,    -- receives the order number (vendas.Controle) or empenho Id
  Filial        INT           NOT NULL DEFAULT 0,
  Lote          BIGINT        NOT NULL DEFAULT 0,    -- 0, or order number (operacoes.cs 'CARGA')
  UID           VARCHAR(60)   NOT NULL DEFAULT '',   -- sale GUID / 'EMPENHO00000001' / carregamento.UID
  Historico     VARCHAR(100)  NOT NULL DEFAULT '',   -- only one INSERT sets it ('CARREGAMENTO')
  PRIMARY KEY (CodMovimento),
  KEY ix_movto_produto (CodProduto),
  KEY ix_movto_uid (UID)
) ENGINE=InnoDB;

-- ------------------------------------------------------------------ van loads ("carregamento")
CREATE TABLE carregamento (                  -- open load of a seller: Vendedor = v AND Acertado = False
  Id        BIGINT      NOT NULL AUTO_INCREMENT,
  Vendedor  INT         NOT NULL DEFAULT 0,
  Acertado  TINYINT(1)  NOT NULL DEFAULT 0,
  UID       VARCHAR(60) NOT NULL DEFAULT '',
  PRIMARY KEY (Id),
  KEY ix_carregamento_vend (Vendedor, Acertado)
) ENGINE=InnoDB;

CREATE TABLE carregamento_saldo (            -- balance per load/product; BOTH Saldo and Qtde are used
  Carregamento  BIGINT        NOT NULL,
  Produto       BIGINT        NOT NULL,
  Qtde          DECIMAL(15,3) NOT NULL DEFAULT 0,   -- filter "s.Qtde > 0" in prod_ualt/codbarras imports
  Saldo         DECIMAL(15,3) NOT NULL DEFAULT 0,   -- "s.Saldo as Estoque", filter "s.Saldo > 0", decremented on sale
  Valor         DECIMAL(15,2) NOT NULL DEFAULT 0,   -- decremented on sale
  PRIMARY KEY (Carregamento, Produto)
) ENGINE=InnoDB;

CREATE TABLE carregamento_itens (            -- aconferencia.cs:152/163 (screen unreachable in this source)
  Id            BIGINT        NOT NULL AUTO_INCREMENT,
  Carregamento  BIGINT        NOT NULL,
  Produto       BIGINT        NOT NULL,
  Qtde          DECIMAL(15,3) NOT NULL DEFAULT 0,
  Data          DATE          NULL,
  PRIMARY KEY (Id),
  KEY ix_ci_carga (Carregamento, Data)
) ENGINE=InnoDB;

CREATE TABLE carregamento_vendas (           -- INSERT ... SELECT 0 AS Id, ... : EXACTLY these 8 columns in this order
  Id            BIGINT        NOT NULL AUTO_INCREMENT,
  Carregamento  BIGINT        NOT NULL,
  Produto       BIGINT        NOT NULL,
  Qtde          DECIMAL(15,3) NOT NULL DEFAULT 0,
  Unitario      DECIMAL(15,4) NOT NULL DEFAULT 0,
  Valor         DECIMAL(15,2) NOT NULL DEFAULT 0,
  Data          DATE          NULL,
  Pedido        BIGINT        NOT NULL DEFAULT 0,
  PRIMARY KEY (Id)
) ENGINE=InnoDB;

CREATE TABLE carregamento_recebidos (        -- INSERT ... SELECT 0 AS Id, ...: EXACTLY these 7 columns in this order
  Id            BIGINT        NOT NULL AUTO_INCREMENT,
  Carregamento  BIGINT        NOT NULL,
  Data          DATE          NULL,
  Conta         BIGINT        NOT NULL DEFAULT 0,
  Valor         DECIMAL(15,2) NOT NULL DEFAULT 0,
  Carteira      INT           NOT NULL DEFAULT 0,
  Recibo        BIGINT        NOT NULL DEFAULT 0,  -- = recebimentos.Sequencia
  PRIMARY KEY (Id)
) ENGINE=InnoDB;

-- ------------------------------------------------------------------ quotes (orcamentos) - "ExportarVendas"
CREATE TABLE orcamentos (
  Orcamento      BIGINT        NOT NULL,     -- vendedor*100000000 + n (app reads it back with Convert.ToInt32!)
  Cliente        BIGINT        NOT NULL DEFAULT 0,
  Data           DATETIME      NULL,         -- 'yyyy-MM-dd HH:mm:ss'
  Nota           VARCHAR(30)   NOT NULL DEFAULT '',   -- 'AND0000001'
  ValorTotal     DECIMAL(15,2) NOT NULL DEFAULT 0,
  Desconto       DECIMAL(15,2) NOT NULL DEFAULT 0,
  Acrescimo      DECIMAL(15,2) NOT NULL DEFAULT 0,    -- receives VlrFrete
  Observacoes    TEXT          NULL,
  Filial         INT           NOT NULL DEFAULT 0,
  Realizado      CHAR(1)       NOT NULL DEFAULT 'S',  -- 'S' on insert; 'F' excluded in QtdeDisponivel
  VlrMercadoria  DECIMAL(15,2) NOT NULL DEFAULT 0,
  Vendedor       INT           NOT NULL DEFAULT 0,
  Avulso         VARCHAR(100)  NOT NULL DEFAULT '',
  Pedido         BIGINT        NOT NULL DEFAULT 0,
  UID            VARCHAR(60)   NOT NULL DEFAULT '',   -- GUID, duplicate check "WHERE UID = ..."
  Auxiliar       INT           NOT NULL DEFAULT 0,
  PRIMARY KEY (Orcamento),
  KEY ix_orcamentos_uid (UID)
) ENGINE=InnoDB;

CREATE TABLE orcamentositens (
  Orcamento    BIGINT        NOT NULL,
  ItemNo       INT           NOT NULL,
  Produto      BIGINT        NOT NULL DEFAULT 0,
  Qtde         DECIMAL(15,3) NOT NULL DEFAULT 0,   -- app sends only 2 decimals here
  VlrUnitario  DECIMAL(15,4) NOT NULL DEFAULT 0,
  VlrTotal     DECIMAL(15,2) NOT NULL DEFAULT 0,
  Vendedor     INT           NOT NULL DEFAULT 0,   -- app actually writes the FILIAL here (bug)
  Descricao    VARCHAR(200)  NOT NULL DEFAULT '',
  Grade        VARCHAR(30)   NOT NULL DEFAULT '',
  Unidade      VARCHAR(6)    NOT NULL DEFAULT 'UN',
  VlrOriginal  DECIMAL(15,2) NOT NULL DEFAULT 0,
  Situacao     CHAR(1)       NOT NULL DEFAULT 'A',
  DataSit      DATE          NULL,
  Responsavel  VARCHAR(30)   NOT NULL DEFAULT '',
  PRIMARY KEY (Orcamento, ItemNo),
  KEY ix_oi_produto (Produto)
) ENGINE=InnoDB;

-- ------------------------------------------------------------------ orders (vendas) - "ExportarPedidos"
CREATE TABLE vendas (
  Controle       BIGINT        NOT NULL,     -- vendedor*100000000 + n
  Cliente        BIGINT        NOT NULL DEFAULT 0,
  Data           DATE          NULL,
  Nota           VARCHAR(30)   NOT NULL DEFAULT '',   -- '0000000001' or local nota
  ValorTotal     DECIMAL(15,2) NOT NULL DEFAULT 0,    -- = VlrTotal + VlrDesconto
  Desconto       DECIMAL(15,2) NOT NULL DEFAULT 0,
  Acrescimo      DECIMAL(15,2) NOT NULL DEFAULT 0,    -- = VlrFrete
  FormaPagto     VARCHAR(30)   NOT NULL DEFAULT '',   -- 'VER DET.'
  DadosPagto     TEXT          NULL,
  NoParcelas     INT           NOT NULL DEFAULT 1,    -- 1, or 999 when "naofinanceiro"
  Filial         INT           NOT NULL DEFAULT 0,
  VlrMercadoria  DECIMAL(15,2) NOT NULL DEFAULT 0,
  Obs            TEXT          NULL,
  Frete          DECIMAL(15,2) NOT NULL DEFAULT 0,
  Acessorias     DECIMAL(15,2) NOT NULL DEFAULT 0,
  Vendedor       INT           NOT NULL DEFAULT 0,
  Separador      INT           NOT NULL DEFAULT 0,
  Entrega        DATE          NULL,                  -- '1991-01-01'
  UID            VARCHAR(60)   NOT NULL DEFAULT '',
  PRIMARY KEY (Controle),
  KEY ix_vendas_uid (UID)
) ENGINE=InnoDB;

CREATE TABLE vendasitens (
  Controle     BIGINT        NOT NULL,
  ItemNo       INT           NOT NULL,
  Produto      BIGINT        NOT NULL DEFAULT 0,
  Qtde         DECIMAL(15,3) NOT NULL DEFAULT 0,
  VlrUnitario  DECIMAL(15,4) NOT NULL DEFAULT 0,
  VlrTotal     DECIMAL(15,2) NOT NULL DEFAULT 0,
  Desconto     DECIMAL(15,2) NOT NULL DEFAULT 0,
  Cancelado    TINYINT(1)    NOT NULL DEFAULT 0,
  Custo        DECIMAL(15,4) NOT NULL DEFAULT 0,
  Vendedor     INT           NOT NULL DEFAULT 0,
  Grade        VARCHAR(30)   NOT NULL DEFAULT '',
  Descricao    VARCHAR(200)  NOT NULL DEFAULT '',
  Pedir        TINYINT(1)    NOT NULL DEFAULT 0,
  UID          VARCHAR(60)   NOT NULL DEFAULT '',
  PRIMARY KEY (Controle, ItemNo)
) ENGINE=InnoDB;

CREATE TABLE vendasassinatura (
  Controle    BIGINT   NOT NULL,
  Assinatura  LONGTEXT NULL,                 -- base64 PNG of the customer's signature
  PRIMARY KEY (Controle)
) ENGINE=InnoDB;

-- ------------------------------------------------------------------ receivables / cash
CREATE TABLE areceber (                      -- read 526 (open items), written 2384/2397, updated 2590/2595
  Controle     BIGINT        NOT NULL,       -- vendedor*100000000 + n for app-created rows
  Cliente      BIGINT        NOT NULL DEFAULT 0,
  Origem       VARCHAR(10)   NOT NULL DEFAULT '',   -- 'PDV'
  Documento    VARCHAR(30)   NOT NULL DEFAULT '',   -- order number '00000000' format
  Emissao      DATE          NOT NULL DEFAULT '2000-01-01',  -- DateTime.Parse: NOT NULL
  Vencto       DATE          NOT NULL DEFAULT '2000-01-01',  -- DateTime.Parse: NOT NULL
  Valor        DECIMAL(15,2) NOT NULL DEFAULT 0,
  Pago         DECIMAL(15,2) NOT NULL DEFAULT 0,
  Juros        DECIMAL(15,2) NOT NULL DEFAULT 0,
  Desconto     DECIMAL(15,2) NOT NULL DEFAULT 0,
  Condicao     CHAR(1)       NOT NULL DEFAULT 'A',   -- 'A' open, 'P' paid
  Carteira     INT           NOT NULL DEFAULT 0,     -- long.Parse: NOT NULL
  Gerado       BIGINT        NOT NULL DEFAULT 0,     -- order number
  Filial       INT           NOT NULL DEFAULT 0,
  Obs          TEXT          NULL,
  DtaPagto     DATE          NULL,
  UID          VARCHAR(60)   NOT NULL DEFAULT '',
  VlrOriginal  DECIMAL(15,2) NOT NULL DEFAULT 0,
  CrtRecebido  INT           NOT NULL DEFAULT 0,
  Vendedor     INT           NOT NULL DEFAULT 0,
  PRIMARY KEY (Controle),
  KEY ix_areceber_cliente (Cliente),
  KEY ix_areceber_condicao (Condicao)
) ENGINE=InnoDB;

CREATE TABLE recebimentos (                  -- "INSERT INTO recebimentos SELECT 0 AS Sequencia, ..., 0 AS Original"
  Sequencia  BIGINT        NOT NULL AUTO_INCREMENT,  --  => EXACTLY these 11 columns in this order
  Conta      BIGINT        NOT NULL DEFAULT 0,       -- areceber.Controle
  Data       DATE          NULL,
  Valor      DECIMAL(15,2) NOT NULL DEFAULT 0,
  Desconto   DECIMAL(15,2) NOT NULL DEFAULT 0,
  Juros      DECIMAL(15,2) NOT NULL DEFAULT 0,
  Filial     INT           NOT NULL DEFAULT 0,
  Obs        VARCHAR(200)  NOT NULL DEFAULT '',
  UID        VARCHAR(60)   NOT NULL DEFAULT '',      -- 'AND007<guid>' (receipts) or sale GUID
  Carteira   INT           NOT NULL DEFAULT 0,
  Original   DECIMAL(15,2) NOT NULL DEFAULT 0,       -- omitted by the INSERT with column list -> needs DEFAULT
  PRIMARY KEY (Sequencia),
  KEY ix_receb_conta (Conta, Data)
) ENGINE=InnoDB;

CREATE TABLE movtocaixa (
  Controle   BIGINT        NOT NULL AUTO_INCREMENT,  -- inserted as 0
  Data       DATE          NULL,
  Historico  VARCHAR(200)  NOT NULL DEFAULT '',
  Entrada    DECIMAL(15,2) NOT NULL DEFAULT 0,
  Saida      DECIMAL(15,2) NOT NULL DEFAULT 0,
  Movto      CHAR(3)       NOT NULL DEFAULT '',      -- VIS PIX CRD CDB CHQ VPZ CRP VLE / XVV XVX XVR XVD XVC XVP XVL
  Conta      BIGINT        NOT NULL DEFAULT 0,       -- receives the ORDER number
  Hora       VARCHAR(5)    NOT NULL DEFAULT '',      -- 'HH:mm' (TIME would also accept it)
  Terminal   INT           NOT NULL DEFAULT 0,       -- vendedor
  Filial     INT           NOT NULL DEFAULT 0,
  Alocacao   INT           NOT NULL DEFAULT 0,       -- contas.Conta of 'VENDAS ANDROID'
  Pedido     BIGINT        NOT NULL DEFAULT 0,
  UID        VARCHAR(60)   NOT NULL DEFAULT '',
  CCusto     INT           NOT NULL DEFAULT 0,
  PRIMARY KEY (Controle)
) ENGINE=InnoDB;

-- ------------------------------------------------------------------ stock reservations (empenho)
CREATE TABLE empenho (                       -- aComunic.cs:2677/2698 (API path only)
  Id               BIGINT      NOT NULL,     -- app computes MAX(Id)+1
  Funcionario      INT         NOT NULL DEFAULT 0,   -- vendedor
  DataHora         DATETIME    NULL,
  Utilizada        TINYINT(1)  NOT NULL DEFAULT 0,
  Cancelada        TINYINT(1)  NOT NULL DEFAULT 0,
  DataHoraRetorno  DATETIME    NULL,
  Area             BIGINT      NOT NULL DEFAULT 0,   -- receives the CLIENT code
  PRIMARY KEY (Id)
) ENGINE=InnoDB;

CREATE TABLE empenhoitens (
  Id                 BIGINT        NOT NULL AUTO_INCREMENT,  -- inserted as 0
  Empenho            BIGINT        NOT NULL,
  Produto            BIGINT        NOT NULL DEFAULT 0,
  Descricao          VARCHAR(200)  NOT NULL DEFAULT '',
  Qtde               DECIMAL(15,3) NOT NULL DEFAULT 0,
  QtdeUsada          DECIMAL(15,3) NOT NULL DEFAULT 0,
  QtdeDevolvida      DECIMAL(15,3) NOT NULL DEFAULT 0,
  DataHoraDevolucao  DATETIME      NULL,
  QuemRegistrou      INT           NOT NULL DEFAULT 0,
  PRIMARY KEY (Id),
  KEY ix_empenhoitens_empenho (Empenho)
) ENGINE=InnoDB;

-- ------------------------------------------------------------------ device backup dumps (MeuDB.BackupBB)
-- "INSERT INTO aux_xNNN SELECT '<base64>' AS base64;"  => exactly ONE column each.
-- Payload = base64(UTF-8(JSON of the local SQLite rows)); can be several MB
-- (base64 of base64 images/signatures): raise max_allowed_packet (e.g. 64M) on the server.
CREATE TABLE aux_xclie   (base64 LONGTEXT NOT NULL) ENGINE=InnoDB;
CREATE TABLE aux_xctas   (base64 LONGTEXT NOT NULL) ENGINE=InnoDB;
CREATE TABLE aux_xlogs   (base64 LONGTEXT NOT NULL) ENGINE=InnoDB;
CREATE TABLE aux_xvendas (base64 LONGTEXT NOT NULL) ENGINE=InnoDB;
CREATE TABLE aux_xitens  (base64 LONGTEXT NOT NULL) ENGINE=InnoDB;
CREATE TABLE aux_xpagtos (base64 LONGTEXT NOT NULL) ENGINE=InnoDB;
